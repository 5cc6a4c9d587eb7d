/*
 * Data access for accounts: Login answers with a JObject, and the others answer with a bare
 * numeric code.
 */
using Authentication.BusinessObjects.Implementation;
using Newtonsoft.Json.Linq;

namespace Authentication.DataRepository.Interface
{
    public interface IUserRepository
    {
        Task<JObject> Login(User user);
        Task<int> ChangePassword(User user);
        Task<int> ForgotPassword(User user);
    }
}

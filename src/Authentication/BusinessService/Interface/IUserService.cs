/*
 * The four account operations behind the user endpoints; every outcome, success or refusal, comes
 * back as a code inside ApiResponse.
 */
using Authentication.BusinessObjects.Abstract;
using Authentication.BusinessObjects.Implementation;

namespace Authentication.BusinessService.Interface
{
    public interface IUserService
    {
        Task<ApiResponse> Authenticate(User user);
        Task<ApiResponse> ChangePassword(User user);
        Task<ApiResponse> ResetPassword(User user);
        Task<ApiResponse> ForgotPassword(User user);
    }
}

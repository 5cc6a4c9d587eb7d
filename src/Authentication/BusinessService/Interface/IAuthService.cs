/*
 * Turns a set of claims into a signed, serialized token string.
 */
using System.Security.Claims;

namespace Authentication.BusinessService.Interface
{
    public interface IAuthService
    {
        string GenerateToken(Claim[] claims);
    }
}

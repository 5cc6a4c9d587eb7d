/*
 * Exposes the four account operations as POST endpoints under api/user, binding the JSON body to
 * User and passing it straight to the user service. The ApiResponse is returned as the body, so
 * the HTTP status is 200 whatever code it carries, and clients must read the code field.
 */
using Authentication.BusinessObjects.Abstract;
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessService.Interface;
using Microsoft.AspNetCore.Mvc;

namespace Authentication.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class UserController : ControllerBase
    {
        private readonly IUserService _userService;

        public UserController(IUserService userService)
        {
            _userService = userService;
        }

        [HttpPost("authenticate")]
        public Task<ApiResponse> Authenticate(User user)
        {
            // Overwrites any IPAddress sent by the client with the connection's address, which is
            // null when it is unknown.
            user.IPAddress = HttpContext.Connection.RemoteIpAddress?.ToString();
            return _userService.Authenticate(user);
        }

        [HttpPost("changepassword")]
        public Task<ApiResponse> ChangePassword(User user)
        {
            return _userService.ChangePassword(user);
        }

        [HttpPost("resetpassword")]
        public Task<ApiResponse> ResetPassword(User user)
        {
            return _userService.ResetPassword(user);
        }

        [HttpPost("forgotpassword")]
        public Task<ApiResponse> ForgotPassword(User user)
        {
            return _userService.ForgotPassword(user);
        }
    }
}

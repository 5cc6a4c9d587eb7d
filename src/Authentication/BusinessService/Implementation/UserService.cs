/*
 * Turns each user request into an ApiResponse by checking required fields, calling the repository
 * and mapping the numeric result code to its configured message through Respond. Authenticate also
 * asks the auth service for a token when the repository reports success. ForgotPassword creates
 * the reset key here, stores it through the repository and mails it only when a user row was
 * updated. Repository codes pass through unchanged.
 */
using System.Security.Claims;
using Authentication.BusinessObjects.Abstract;
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessService.Interface;
using Authentication.DataRepository.Interface;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;

namespace Authentication.BusinessService.Implementation
{
    public class UserService : IUserService
    {
        private readonly IUserRepository _userRepository;
        private readonly IAuthService _authService;
        private readonly INotificationService _notificationService;
        private readonly IOptions<ResponseCodes> _responseCodes;

        public UserService(IUserRepository userRepository, IAuthService authService,
            INotificationService notificationService, IOptions<ResponseCodes> responseCodes)
        {
            _userRepository = userRepository;
            _authService = authService;
            _notificationService = notificationService;
            _responseCodes = responseCodes;
        }

        public async Task<ApiResponse> Authenticate(User user)
        {
            // Login returns its code as a string inside a JObject; only the success code 6101
            // carries the contact fields read below.
            JObject result = await _userRepository.Login(user);
            string code = (string)result["code"];
            string token = null;
            if (code == "6101")
            {
                token = _authService.GenerateToken(new[]
                {
                    new Claim(ClaimTypes.Name, user.Login),
                    new Claim("contactId", (string)result["contactID"]),
                    new Claim("companyReference", (string)result["companyReference"]),
                    new Claim("contactReference", (string)result["contactReference"])
                });
            }
            // For any other code the result holds only "code", so status and the references come
            // out null, contactId falls back to 0 and token stays null.
            return Respond(int.Parse(code), JObject.FromObject(new
            {
                token,
                status = (string)result["status"],
                companyReference = (string)result["companyReference"],
                contactReference = (string)result["contactReference"],
                contactId = (int?)result["contactID"] ?? 0
            }));
        }

        public async Task<ApiResponse> ChangePassword(User user)
        {
            // The checks run in this order, so a body missing both passwords is answered with
            // 6116.
            if (string.IsNullOrEmpty(user.Password))
            {
                return Respond(6116);
            }
            if (string.IsNullOrEmpty(user.NewPassword))
            {
                return Respond(6117);
            }
            if (string.IsNullOrEmpty(user.Login))
            {
                return Respond(6119);
            }
            return Respond(await _userRepository.ChangePassword(user));
        }

        public async Task<ApiResponse> ResetPassword(User user)
        {
            // A non-empty ResetKey is what makes the repository's ChangePassword take the reset
            // path, which looks the user up by key instead of by login and password.
            if (string.IsNullOrEmpty(user.ResetKey) || string.IsNullOrEmpty(user.NewPassword))
            {
                return Respond(6115);
            }
            return Respond(await _userRepository.ChangePassword(user));
        }

        public async Task<ApiResponse> ForgotPassword(User user)
        {
            // The key is set before the repository call so that the stored value and the mailed
            // one are the same 32 hex digits.
            user.ResetKey = Guid.NewGuid().ToString("N");
            int code = await _userRepository.ForgotPassword(user);
            if (code == 6129)
            {
                // Login is used as the recipient address.
                await _notificationService.SendEmail(user.Login, "Password reset",
                    $"Your password reset key: {user.ResetKey}");
            }
            return Respond(code);
        }

        private ApiResponse Respond(int code, JObject response = null)
        {
            // A code with no entry under ResponseCodes makes the dictionary indexer throw
            // KeyNotFoundException.
            return new ApiResponse { Code = code, Message = _responseCodes.Value[code.ToString()], Response = response };
        }
    }
}

/*
 * Builds and signs a bearer token from claims the caller supplies. Key, issuer, audience and
 * lifetime are read from configuration on each call, so changed settings apply to the next token.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Authentication.BusinessService.Interface;
using Microsoft.IdentityModel.Tokens;

namespace Authentication.BusinessService.Implementation
{
    /// <summary>
    /// Signs an HS256 JWT with the "Jwt" settings: Key (32 characters or more), Issuer, Audience, ExpiryMinutes.
    /// </summary>
    public class AuthService : IAuthService
    {
        private readonly IConfiguration _configuration;

        public AuthService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public string GenerateToken(Claim[] claims)
        {
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_configuration["Jwt:Key"]));
            // Expiry is UTC now plus ExpiryMinutes; for example, 30 gives a token valid for half
            // an hour. A missing setting reads as 0, so the token is already expired when it is
            // issued.
            var token = new JwtSecurityToken(_configuration["Jwt:Issuer"], _configuration["Jwt:Audience"], claims,
                expires: DateTime.UtcNow.AddMinutes(_configuration.GetValue<double>("Jwt:ExpiryMinutes")),
                signingCredentials: new SigningCredentials(key, SecurityAlgorithms.HmacSha256));
            return new JwtSecurityTokenHandler().WriteToken(token);
        }
    }
}

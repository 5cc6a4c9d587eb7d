/*
 * Tests the user service's Authenticate, ChangePassword and ResetPassword against mocked
 * dependencies. AutoFixture with AutoMoq builds the service, and freezing the repository,
 * auth-service, notification-service and options mocks first means the service's constructor
 * receives those same instances. Each test stubs the repository to return a response code: a
 * JObject carrying a string "code" for Login, or a plain int for ChangePassword. It then calls the
 * service and asserts the Code and Message of the returned ApiResponse. Each expected message is
 * the text the Codes table gives for that code, which the options mock hands to the service.
 */
using System;
using System.Threading.Tasks;
using AutoFixture;
using AutoFixture.AutoMoq;
using Moq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using Authentication.BusinessObjects.Abstract;
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessService.Implementation;
using Authentication.BusinessService.Interface;
using Authentication.DataRepository.Interface;
using Microsoft.Extensions.Options;
using System.Security.Claims;

namespace Authentication.BusinessService.Tests.BusinessServices
{
    /// <summary>
    /// NUnit runs Setup before every test in this fixture, so each test starts with a new fixture
    /// and new mocks and no stubs carried over from another test.
    /// </summary>
    [TestFixture]
    public class UserServiceTests
    {
        /// <summary>
        /// Recreated in each Setup; it holds the frozen mocks that the service under test is built
        /// from.
        /// </summary>
        private IFixture _fixture;
        private Mock<IUserRepository> _userRepository;
        private Mock<IAuthService> _authService;
        private Mock<IOptions<ResponseCodes>> _responseCodes;
        private Mock<INotificationService> _notificationService;
        /// <summary>
        /// The system under test, typed by its interface and created from the fixture so its
        /// dependencies are the frozen mocks above.
        /// </summary>
        private IUserService _userService;
        [SetUp]
        public void Setup()
        {
            _fixture = new Fixture();
            // AutoMoqCustomization lets the fixture supply Moq mocks for interface-typed
            // constructor parameters; without it, Create<UserService> could not produce
            // IUserRepository or the other abstractions.
            _fixture.Customize(new AutoMoqCustomization());
            // Freeze makes the fixture hand out this one mock instance wherever the type is
            // needed; these calls must come before Create at the end of Setup, or the service
            // would get mocks different from the ones the tests configure.
            _userRepository = _fixture.Freeze<Mock<IUserRepository>>();
            _authService = _fixture.Freeze<Mock<IAuthService>>();
            _notificationService = _fixture.Freeze<Mock<INotificationService>>();
            _responseCodes = _fixture.Freeze<Mock<IOptions<ResponseCodes>>>();
            // Codes builds a new ResponseCodes on every get; passing the value to Returns reads it
            // once, so the service sees a single instance for the whole test.
            _responseCodes.Setup(x => x.Value).Returns(Codes);
            _userService = _fixture.Create<UserService>();
        }
        

        [Test]
        public async Task Authenticate_should_Return_ResponseCode_6101()
        {
            // Stands in for the repository's login result: code is a string, unlike the int codes
            // ChangePassword returns, and the other fields are the contact data for an active
            // user.
            JObject jObject = JObject.FromObject(new
            {
                code = "6101",
                status = "Active",
                contactID = 1,
                companyReference = "Test Company",
                contactReference = "Test Contact",

            });
            // It.IsAny matches any User, so the login and password passed below do not affect
            // which code comes back; the stub alone decides the outcome.
            _userRepository.Setup(x => x.Login(It.IsAny<User>())).Returns(Task.FromResult(jObject));
            var token = "YOUR_JWT_TOKEN";
            // Any claim array yields this fixed token, so the test does not depend on which claims
            // the service builds.
            _authService.Setup(x => x.GenerateToken(It.IsAny<Claim[]>())).Returns(token);
            var actualResult = await _userService.Authenticate(new User { Login = "Test123@test.com", Password = "Password1!",IPAddress = "1.1.1.1" });
            ApiResponse expectedResult = new ApiResponse
            {
                Code = 6101,
                Message = "Logged in Successfully.",
                Response = JObject.FromObject(new
                {
                    token = token,
                    status= "Active",
                    companyReference = "Test Company",
                    contactReference = "Test Contact",
                    contactId = 1
                })
            };
            // Only Code and Message are compared, so the test checks that code 6101 becomes
            // "Logged in Successfully." and leaves the token and contact fields of Response
            // outside its scope.
            Assert.AreEqual(expectedResult.Code, actualResult.Code);
            Assert.AreEqual(expectedResult.Message, actualResult.Message);
        }
        

        [Test]
        public async Task Authenticate_should_Return_ResponseCode_6102()
        {
            // These nulls are written into the JObject as JSON null properties, mimicking a failed
            // login that returns no status, contact or company data.
            string token = null, status= null;
            int? contactID = null;
            string companyReference = null, contactReference = null;

            JObject jObject = JObject.FromObject(new
            {
                code = "6102",
                status = status,
                contactID = contactID,
                companyReference = companyReference,
                contactReference = contactReference,

            });


            // No GenerateToken stub is set here; for a failure code the test expects only the code
            // and its message.
            _userRepository.Setup(x => x.Login(It.IsAny<User>())).Returns(Task.FromResult(jObject));
            var actualResult = await _userService.Authenticate(new User { Login = "Test123@test.com", Password = "Password11",IPAddress = "1.1.1.1" });
            ApiResponse expectedResult = new ApiResponse
            {
                Code = 6102,
                Message = "Invalid combination of Username and Password.",
                Response = JObject.FromObject(new
                {
                    token = token,
                    status = status,
                    companyReference = companyReference,
                    contactReference = contactReference,
                    contactId = 0
                })
            };
            Assert.AreEqual(expectedResult.Code, actualResult.Code);
            Assert.AreEqual(expectedResult.Message, actualResult.Message);
        }
        [Test]
        public async Task Authenticate_should_Return_ResponseCode_6103()
        {
            string token = null, status = null;
            int? contactID = null;
            string companyReference = null, contactReference = null;

            // Same failure-shaped payload as the 6102 test, written on one line, with code 6103.
            JObject jObject = JObject.FromObject(new { code = "6103", status = status, contactID = contactID, companyReference = companyReference, contactReference = contactReference });


            _userRepository.Setup(x => x.Login(It.IsAny<User>())).Returns(Task.FromResult(jObject));
            // The different login is not seen by the stub; 6103 comes from the JObject above
            // regardless of input.
            var actualResult = await _userService.Authenticate(new User { Login = "saas@test.com", Password = "Password1!",IPAddress = "1.1.1.1" });
            ApiResponse expectedResult = new ApiResponse
            {
                Code = 6103,
                Message = "You have entered an invalid email and password combination.Please try again.",
                Response = JObject.FromObject(new
                {
                    token = token,
                    status = status,
                    companyReference = companyReference,
                    contactReference = contactReference,
                    contactId = 0
                })
            };
            Assert.AreEqual(expectedResult.Code, actualResult.Code);
            Assert.AreEqual(expectedResult.Message, actualResult.Message);
        }
        [Test]
        public async Task Authenticate_should_Return_ResponseCode_6104()
        {
            string token = null, status = null;
            int? contactID = null;
            string companyReference = null, contactReference = null;

            // Locked-account case: the payload again carries nulls and only the code differs.
            JObject jObject = JObject.FromObject(new
            {
                code = "6104",
                status = status,
                contactID = contactID,
                companyReference = companyReference,
                contactReference = contactReference,

            });


            _userRepository.Setup(x => x.Login(It.IsAny<User>())).Returns(Task.FromResult(jObject));
            var actualResult = await _userService.Authenticate(new User { Login = "Test123@test.com", Password = "Password1!",IPAddress = "1.1.1.1" });
            ApiResponse expectedResult = new ApiResponse
            {
                Code = 6104,
                Message = "Your Account is Locked, Please Contact Administrator.",
                Response = JObject.FromObject(new
                {
                    token = token,
                    status = status,
                    companyReference = companyReference,
                    contactReference = contactReference,
                    contactId = 0
                })
            };
            Assert.AreEqual(expectedResult.Code, actualResult.Code);
            Assert.AreEqual(expectedResult.Message, actualResult.Message);
        }
        [Test]
        public async Task ChangePassword_should_Return_ResponseCode_6116()
        {
            // ChangePassword on the repository returns the code as an int directly, rather than
            // inside a JObject as Login does.
            _userRepository.Setup(x => x.ChangePassword(It.IsAny<User>())).Returns(Task.FromResult(6116));
            // The User here has no Password, matching the 6116 meaning, but the stub returns 6116
            // for any User; the test checks the code-to-message mapping, not the validation.
            var actualResult = await _userService.ChangePassword(new User { Login = "Test123@test.com", NewPassword = "newPassword" });
            ApiResponse expectedResult = new ApiResponse { Code = 6116, Message = "Password not provided" };
            Assert.AreEqual(expectedResult.Code, actualResult.Code);
            Assert.AreEqual(expectedResult.Message, actualResult.Message);
        }
        [Test]
        public async Task ChangePassword_should_Return_ResponseCode_6117()
        {
            _userRepository.Setup(x => x.ChangePassword(It.IsAny<User>())).Returns(Task.FromResult(6117));
            // Id is set but Login is not; the expected 6117 still comes from the stub, not from
            // these field values.
            var actualResult = await _userService.ChangePassword(new User { Id = 1, Password = "Password" });
            ApiResponse expectedResult = new ApiResponse { Code = 6117, Message = "New Password not provided" };
            Assert.AreEqual(expectedResult.Code, actualResult.Code);
            Assert.AreEqual(expectedResult.Message, actualResult.Message);
        }
        [Test]
        public async Task ChangePassword_should_Return_ResponseCode_6119()
        {
            _userRepository.Setup(x => x.ChangePassword(It.IsAny<User>())).Returns(Task.FromResult(6119));
            // No Login is set, in line with 6119 "Login not provided"; again the stub fixes the
            // code.
            var actualResult = await _userService.ChangePassword(new User { Password = "Password", NewPassword = "newPassword" });
            ApiResponse expectedResult = new ApiResponse { Code = 6119, Message = "Login not provided" };
            Assert.AreEqual(expectedResult.Code, actualResult.Code);
            Assert.AreEqual(expectedResult.Message, actualResult.Message);
        }
        [Test]
        public async Task ChangePassword_should_Return_Response()
        {
            // Success case: 6112 should come back as "Password Changed", the same code and text
            // the reset-password success test expects.
            _userRepository.Setup(x => x.ChangePassword(It.IsAny<User>())).Returns(Task.FromResult(6112));
            var actualResult = await _userService.ChangePassword(new User { Login = "Test123@test.com",Password = "Password", NewPassword = "newPassword" });
            ApiResponse expectedResult = new ApiResponse { Code = 6112, Message = "Password Changed" };
            Assert.AreEqual(expectedResult.Code, actualResult.Code);
            Assert.AreEqual(expectedResult.Message, actualResult.Message);
        }

        [Test]
        public async Task ResetPassword_should_Return_6115_Response_When_Invalid_Input()
        {
            // An empty User has no ResetKey or NewPassword; the ChangePassword stub also returns
            // 6115, so the expected code is the same whether or not the service reaches the
            // repository.
            _userRepository.Setup(x => x.ChangePassword(It.IsAny<User>())).Returns(Task.FromResult(6115));
            var actualResult = await _userService.ResetPassword(new User());
            ApiResponse expectedResult = new ApiResponse { Code = 6115, Message = "Invalid Input" };
            Assert.AreEqual(expectedResult.Code, actualResult.Code);
            Assert.AreEqual(expectedResult.Message, actualResult.Message);
        }
        [Test]
        public async Task ResetPassword_should_Return_6112_Response_When_All_Ok()
        {
            _userRepository.Setup(x => x.ChangePassword(It.IsAny<User>())).Returns(Task.FromResult(6112));
            // ResetKey and NewPassword are arbitrary non-empty strings; their content does not
            // matter because the stub returns 6112 for any User.
            var actualResult = await _userService.ResetPassword(new User { ResetKey = "sdfsdfdf", NewPassword = "sdfsdfds" });
            ApiResponse expectedResult = new ApiResponse { Code = 6112, Message = "Password Changed" };
            // Requires exactly one repository ChangePassword call during ResetPassword; zero calls
            // or a second call fails the test.
            _userRepository.Verify(m => m.ChangePassword(It.IsAny<User>()), Times.Once);
            Assert.AreEqual(expectedResult.Code, actualResult.Code);
            Assert.AreEqual(expectedResult.Message, actualResult.Message);
        }
        /// <summary>
        /// Table of code-to-message pairs supplied to the service through the options mock; keys
        /// are strings, and each expected Message in the tests above is the text stored here for
        /// that code.
        /// </summary>
        public ResponseCodes Codes
        {
            get
            {
                // A fresh instance on each read, so a change made to one returned table never
                // reaches another read.
                ResponseCodes codes = new ResponseCodes();
                codes.Add("6101", "Logged in Successfully.");
                codes.Add("6102", "Invalid combination of Username and Password.");
                codes.Add("6103", "You have entered an invalid email and password combination.Please try again.");
                codes.Add("6104", "Your Account is Locked, Please Contact Administrator.");
                codes.Add("6105", "Same Password already Present");
                codes.Add("6106", "Not proper length");
                codes.Add("6107", "Not enough Lower Case");
                codes.Add("6108", "Not enough Upper Case");
                codes.Add("6109", "Not enough Numeric Values");
                codes.Add("6110", "Not enough Non-Alpha Numeric Values");
                codes.Add("6111", "Consecutive Characters Found");
                codes.Add("6112", "Password Changed");
                codes.Add("6113", "Wrong Password");
                codes.Add("6114", "");
                codes.Add("6115", "Invalid Input");
                codes.Add("6116", "Password not provided");
                codes.Add("6117", "New Password not provided");
                codes.Add("6118", "User ID not provided");
                codes.Add("6119", "Login not provided");
                codes.Add("6129", "Reset password request saved successfully");
                codes.Add("6128", "User with provided email doesn't exist");
                return codes;
            }
        }
    }
}

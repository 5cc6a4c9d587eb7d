/*
 * Integration tests that post JSON to each user endpoint and assert the result code in the body.
 * They cover login and lockout, each password rule, and the forgot-and-reset flow through the mail
 * file. Each test seeds one account whose stored hash matches Password, so logging in with it
 * succeeds.
 */
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NUnit.Framework;

namespace Authentication.Tests
{
    /// <summary>
    /// Runs the real program over HTTP, on a new SQLite database and mail pickup folder for each test.
    /// </summary>
    [TestFixture]
    public class UserApiTests
    {
        private const string Login = "ann@example.com";
        private const string Password = "Passw0rd!";
        // What `printf %s 'Passw0rd!' | sha256sum` prints, as README tells a user to store it.
        private const string PasswordHash = "e66dedb3a2f5e31b8187796536346aacd5ecdcb767c5afec3e8c285eb6a570d6";
        /// <summary>
        /// Per-test temporary folder holding the database and the mail pickup directory; TearDown
        /// deletes it.
        /// </summary>
        private string _folder;
        private WebApplicationFactory<Program> _factory;
        private HttpClient _client;

        [SetUp]
        public void Setup()
        {
            _folder = Directory.CreateTempSubdirectory().FullName;
            string connectionString = "Data Source=" + Path.Combine(_folder, "test.db");
            // These settings override configuration so the app uses this test's database and
            // writes mail as .eml files instead of sending it.
            _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder
                .UseSetting("ConnectionStrings:Authentication", connectionString)
                .UseSetting("Smtp:PickupDirectory", Path.Combine(_folder, "mail")));
            // Creating the client starts the host, which runs Program's CREATE TABLE; the INSERT
            // below needs the table to exist by then.
            _client = _factory.CreateClient();
            using var connection = new SqliteConnection(connectionString);
            connection.Open();
            var command = connection.CreateCommand();
            // Status and FailedAttempts come from column defaults, so the account starts Active
            // with no failures.
            command.CommandText = "INSERT INTO Users (Login, PasswordHash, ContactId, CompanyReference, ContactReference) "
                + "VALUES ($login, $hash, 7, 'Company', 'Contact')";
            command.Parameters.AddWithValue("$login", Login);
            command.Parameters.AddWithValue("$hash", PasswordHash);
            command.ExecuteNonQuery();
        }

        [TearDown]
        public void TearDown()
        {
            _client.Dispose();
            _factory.Dispose();
            // Pooled connections keep the database file open; clearing them lets the folder be
            // deleted.
            SqliteConnection.ClearAllPools();
            Directory.Delete(_folder, true);
        }

        [Test]
        public async Task Authenticate_answers_each_login_code()
        {
            // Successful login: contactId 7 comes from the seeded row, and a token is issued.
            JObject result = await Post("authenticate", new { login = Login, password = Password });
            Assert.AreEqual(6101, (int)result["code"]);
            Assert.AreEqual(7, (int)result["response"]["contactId"]);
            Assert.IsNotEmpty((string)result["response"]["token"]);
            // An empty login matches no row, giving 6103.
            Assert.AreEqual(6103, await Code("authenticate", new { login = "", password = Password }));
            // Failures one and two give 6102; the third reaches the limit of 3 and locks the
            // account.
            Assert.AreEqual(6102, await Code("authenticate", new { login = Login, password = "Wrong1!" }));
            Assert.AreEqual(6102, await Code("authenticate", new { login = Login, password = "Wrong1!" }));
            Assert.AreEqual(6104, await Code("authenticate", new { login = Login, password = "Wrong1!" }));
            // Once the account is locked, even the right password is refused.
            Assert.AreEqual(6104, await Code("authenticate", new { login = Login, password = Password }));
        }

        [Test]
        public async Task ChangePassword_checks_the_current_password_and_the_rules()
        {
            // Each new password fails exactly one rule, checked in order, until the valid one is
            // stored.
            Assert.AreEqual(6113, await ChangePassword("Wrong1!", "N3w-Passw0rd"));
            Assert.AreEqual(6105, await ChangePassword(Password, Password));
            Assert.AreEqual(6106, await ChangePassword(Password, "N3w-Pw"));
            Assert.AreEqual(6107, await ChangePassword(Password, "N3W-PASSW0RD"));
            Assert.AreEqual(6108, await ChangePassword(Password, "n3w-passw0rd"));
            Assert.AreEqual(6109, await ChangePassword(Password, "New-Password"));
            // Letters and digits only, with no symbol, gives 6110.
            Assert.AreEqual(6110, await ChangePassword(Password, "N3wPassw0rd"));
            Assert.AreEqual(6111, await ChangePassword(Password, "N3w-Passsw0rd"));
            Assert.AreEqual(6112, await ChangePassword(Password, "N3w-Passw0rd"));
            Assert.AreEqual(6101, await Code("authenticate", new { login = Login, password = "N3w-Passw0rd" }));
        }

        [Test]
        public async Task ResetPassword_takes_the_key_from_the_mail_once()
        {
            // An unknown login updates no row, giving 6128, and no mail is written, so the folder
            // holds exactly one file for the Single call below.
            Assert.AreEqual(6128, await Code("forgotpassword", new { login = "bob@example.com" }));
            Assert.AreEqual(6129, await Code("forgotpassword", new { login = Login }));
            string mail = File.ReadAllText(Directory.GetFiles(Path.Combine(_folder, "mail"), "*.eml").Single());
            StringAssert.Contains("To: " + Login, mail);
            // The key is a GUID in N format: 32 lower-case hex digits.
            string resetKey = Regex.Match(mail, "key: ([0-9a-f]{32})").Groups[1].Value;
            Assert.AreEqual(6115, await Code("resetpassword", new { resetKey = "wrong", newPassword = "N3w-Passw0rd" }));
            Assert.AreEqual(6112, await Code("resetpassword", new { resetKey, newPassword = "N3w-Passw0rd" }));
            Assert.AreEqual(6101, await Code("authenticate", new { login = Login, password = "N3w-Passw0rd" }));
            // The key was cleared on use, so reusing it finds no row and gives 6115.
            Assert.AreEqual(6115, await Code("resetpassword", new { resetKey, newPassword = "0ther-Passw0rd" }));
        }

        private Task<int> ChangePassword(string password, string newPassword)
        {
            return Code("changepassword", new { login = Login, password, newPassword });
        }

        private async Task<JObject> Post(string action, object body)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await _client.PostAsync("api/user/" + action, content);
            // EnsureSuccessStatusCode throws on a non-2xx status; every outcome is expected as 200
            // with the code in the body.
            return JObject.Parse(await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync());
        }

        private async Task<int> Code(string action, object body)
        {
            return (int)(await Post(action, body))["code"];
        }
    }
}

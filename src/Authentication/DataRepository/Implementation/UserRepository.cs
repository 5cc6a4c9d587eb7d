/*
 * Stores accounts in SQLite and answers each operation with a numeric result code. Every method
 * opens its own connection, runs parameterized SQL through Command and disposes everything before
 * returning. Login enforces lockout by counting consecutive failures, ChangePassword serves both
 * the logged-in change and the reset-key path, and ForgotPassword only records the key the service
 * generated.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Authentication.BusinessObjects.Implementation;
using Authentication.DataRepository.Interface;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;

namespace Authentication.DataRepository.Implementation
{
    /// <summary>
    /// The Users table in the SQLite database of "ConnectionStrings:Authentication". Passwords are
    /// stored as the lower-case hex SHA-256 of their UTF-8 bytes.
    /// </summary>
    public class UserRepository : IUserRepository
    {
        /// <summary>
        /// The third consecutive wrong password locks the account; a successful login resets the
        /// count.
        /// </summary>
        private const int MaxFailedAttempts = 3;
        private readonly string _connectionString;

        public UserRepository(IConfiguration configuration)
        {
            _connectionString = configuration.GetConnectionString("Authentication");
        }

        public async Task<JObject> Login(User user)
        {
            using var connection = await Open();
            using var reader = await Command(connection, "SELECT Id, PasswordHash, Status, FailedAttempts, ContactId, "
                + "CompanyReference, ContactReference FROM Users WHERE Login = $p0", user.Login).ExecuteReaderAsync();
            if (!reader.Read())
            {
                return new JObject { ["code"] = "6103" };
            }
            // Locked is checked before the password, so once an account is locked even the correct
            // password gets 6104.
            if (reader.GetString(2) == "Locked")
            {
                return new JObject { ["code"] = "6104" };
            }
            if (reader.GetString(1) != Hash(user.Password))
            {
                // Trace: with FailedAttempts at 2, a wrong password makes 3, which reaches
                // MaxFailedAttempts, stores Status Locked and returns 6104. From 0 or 1 it stores
                // the new count, keeps the status and returns 6102.
                int failedAttempts = reader.GetInt32(3) + 1;
                bool locked = failedAttempts >= MaxFailedAttempts;
                await Command(connection, "UPDATE Users SET FailedAttempts = $p1, Status = $p2 WHERE Id = $p0",
                    reader.GetInt32(0), failedAttempts, locked ? "Locked" : reader.GetString(2)).ExecuteNonQueryAsync();
                return new JObject { ["code"] = locked ? "6104" : "6102" };
            }
            // Success clears the failure count and records the caller's address.
            await Command(connection, "UPDATE Users SET FailedAttempts = 0, IPAddress = $p1 WHERE Id = $p0",
                reader.GetInt32(0), user.IPAddress).ExecuteNonQueryAsync();
            // Codes are strings here, and the key is spelled contactID, which is what UserService
            // reads.
            return new JObject
            {
                ["code"] = "6101",
                ["status"] = reader.GetString(2),
                ["contactID"] = reader.GetInt32(4),
                ["companyReference"] = reader.GetString(5),
                ["contactReference"] = reader.GetString(6)
            };
        }

        /// <summary>
        /// Changes the password of the user with that login and current password, or, when a reset key
        /// is given, of the user holding that key, which is then used up.
        /// </summary>
        public async Task<int> ChangePassword(User user)
        {
            bool reset = !string.IsNullOrEmpty(user.ResetKey);
            using var connection = await Open();
            // The lookup itself checks the current password: in the login path only a row with a
            // matching hash is found.
            using var reader = await (reset
                ? Command(connection, "SELECT Id, PasswordHash FROM Users WHERE ResetKey = $p0", user.ResetKey)
                : Command(connection, "SELECT Id, PasswordHash FROM Users WHERE Login = $p0 AND PasswordHash = $p1",
                    user.Login, Hash(user.Password))).ExecuteReaderAsync();
            if (!reader.Read())
            {
                // 6115 means an unknown reset key; 6113 means a wrong login or password.
                return reset ? 6115 : 6113;
            }
            // The current hash is passed so that the first rule can refuse reuse of the same
            // password.
            int code = CheckRules(user.NewPassword, reader.GetString(1));
            if (code != 0)
            {
                return code;
            }
            // Clearing ResetKey makes each key usable once; a second reset with it finds no row.
            await Command(connection, "UPDATE Users SET PasswordHash = $p1" + (reset ? ", ResetKey = NULL" : "") + " WHERE Id = $p0",
                reader.GetInt32(0), Hash(user.NewPassword)).ExecuteNonQueryAsync();
            return 6112;
        }

        public async Task<int> ForgotPassword(User user)
        {
            using var connection = await Open();
            int rows = await Command(connection, "UPDATE Users SET ResetKey = $p1 WHERE Login = $p0",
                user.Login, user.ResetKey).ExecuteNonQueryAsync();
            // Login is UNIQUE, so one updated row means the user exists; a new request replaces
            // any earlier key.
            return rows == 0 ? 6128 : 6129;
        }

        /// <summary>
        /// The password rules on a new password, in order; 0 when it passes them all.
        /// </summary>
        private static int CheckRules(string newPassword, string currentHash)
        {
            // The first failing rule decides the code. For example, "N3wPassw0rd" passes the
            // length, case and digit checks but has no symbol, so it gets 6110. newPassword must
            // not be null, which UserService ensures before either call path.
            if (Hash(newPassword) == currentHash) return 6105;
            if (newPassword.Length < 8) return 6106;
            if (!newPassword.Any(char.IsLower)) return 6107;
            if (!newPassword.Any(char.IsUpper)) return 6108;
            if (!newPassword.Any(char.IsDigit)) return 6109;
            if (newPassword.All(char.IsLetterOrDigit)) return 6110;
            // Three identical characters in a row, such as the "sss" in "N3w-Passsw0rd", give
            // 6111.
            if (Regex.IsMatch(newPassword, @"(.)\1\1")) return 6111;
            return 0;
        }

        private static string Hash(string password)
        {
            // A null password hashes as the empty string; the result is 64 lower-case hex digits.
            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? "")));
        }

        private async Task<SqliteConnection> Open()
        {
            var connection = new SqliteConnection(_connectionString);
            await connection.OpenAsync();
            return connection;
        }

        /// <summary>
        /// The SQL with the values bound as $p0, $p1, ... in order.
        /// </summary>
        private static SqliteCommand Command(SqliteConnection connection, string sql, params object[] values)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                // A null value, such as an unknown IPAddress, is bound as DBNull and written as
                // SQL NULL.
                command.Parameters.AddWithValue("$p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }
    }
}

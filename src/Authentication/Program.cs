/*
 * Wires up the services, binds the ResponseCodes section and makes sure the Users table exists
 * before the app starts serving requests.
 */
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessService.Implementation;
using Authentication.BusinessService.Interface;
using Authentication.DataRepository.Implementation;
using Authentication.DataRepository.Interface;
using Microsoft.Data.Sqlite;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers().AddNewtonsoftJson();
builder.Services.Configure<ResponseCodes>(builder.Configuration.GetSection("ResponseCodes"));
// The user service and repository are created per request; the token and mail services are
// singletons, since they only hold configuration.
builder.Services.AddScoped<IUserService, UserService>();
builder.Services.AddScoped<IUserRepository, UserRepository>();
builder.Services.AddSingleton<IAuthService, AuthService>();
builder.Services.AddSingleton<INotificationService, NotificationService>();

var app = builder.Build();
using (var connection = new SqliteConnection(app.Configuration.GetConnectionString("Authentication")))
{
    connection.Open();
    var command = connection.CreateCommand();
    // IF NOT EXISTS keeps existing data across restarts. The defaults give rows inserted with only
    // a login and hash the non-null Status, FailedAttempts and reference values that Login reads.
    command.CommandText = @"CREATE TABLE IF NOT EXISTS Users (
        Id INTEGER PRIMARY KEY,
        Login TEXT UNIQUE,
        PasswordHash TEXT,
        Status TEXT DEFAULT 'Active',
        FailedAttempts INTEGER DEFAULT 0,
        ContactId INTEGER DEFAULT 0,
        CompanyReference TEXT DEFAULT '',
        ContactReference TEXT DEFAULT '',
        ResetKey TEXT,
        IPAddress TEXT)";
    command.ExecuteNonQuery();
}
app.MapControllers();
app.Run();

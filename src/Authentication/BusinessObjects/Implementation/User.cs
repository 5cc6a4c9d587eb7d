/*
 * Request body shared by every user endpoint; each operation reads just its fields, and the
 * controller sets IPAddress.
 */
namespace Authentication.BusinessObjects.Implementation
{
    public class User
    {
        public int Id { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string NewPassword { get; set; }
        public string ResetKey { get; set; }
        public string IPAddress { get; set; }
    }
}

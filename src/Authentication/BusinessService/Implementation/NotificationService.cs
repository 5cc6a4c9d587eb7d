using System.Net.Mail;
using Authentication.BusinessService.Interface;

namespace Authentication.BusinessService.Implementation
{
    /// <summary>
    /// Sends mail through the "Smtp" settings (Host, Port, From); when Smtp:PickupDirectory is set,
    /// each mail is written there as a .eml file instead.
    /// </summary>
    public class NotificationService : INotificationService
    {
        private readonly IConfiguration _configuration;

        public NotificationService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public async Task SendEmail(string to, string subject, string body)
        {
            using var client = new SmtpClient(_configuration["Smtp:Host"], _configuration.GetValue<int>("Smtp:Port"));
            string pickupDirectory = _configuration["Smtp:PickupDirectory"];
            if (!string.IsNullOrEmpty(pickupDirectory))
            {
                client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                client.PickupDirectoryLocation = Directory.CreateDirectory(pickupDirectory).FullName;
            }
            using var message = new MailMessage(_configuration["Smtp:From"], to, subject, body);
            await client.SendMailAsync(message);
        }
    }
}

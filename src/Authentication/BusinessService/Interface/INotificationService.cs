/*
 * Abstraction for sending one email to a single recipient.
 */
namespace Authentication.BusinessService.Interface
{
    public interface INotificationService
    {
        Task SendEmail(string to, string subject, string body);
    }
}

/*
 * Sends one notification made of a title and body text.
 */
namespace ZalviRia.ServiceContracts
{
    public interface INotificationManager
    {
        void SendNotification(string title, string text);
    }
}

/*
 * Every SendNotification call ends in NotSupportedException, so no notification is ever delivered
 * through this class.
 */
using System;

namespace ZalviRia
{
    public class XNotificationManager : ServiceContracts.INotificationManager
    {
        public void SendNotification(string title, string text)
        {
            throw new NotSupportedException();
        }
    }
}

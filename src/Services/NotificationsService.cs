using System.Threading.Tasks;

namespace VPN_Base.Services
{
    public class NotificationsService
    {
        static NotificationsService _instance;
        static readonly object _padlock = new object();

        public static NotificationsService Instance
        {
            get
            {
                lock (_padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new NotificationsService();
                    }

                    return _instance;
                }
            }
        }

        /// <summary>
        /// The library has no window: the notification goes to the log. The click action
        /// belongs to the client's window and is not started here.
        /// </summary>
        public void ShowNotification(string title, string message, Task onClick = null)
        {
            LoggerService.Instance.Info($"Notification: {title}: {message}");
        }
    }
}

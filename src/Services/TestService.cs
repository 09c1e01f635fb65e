/*
 * Throws a deliberate exception five seconds after being called, logs it through LoggerService and
 * shows its full text in a message box. SimulateExceptionWithDelay is async void, so the caller
 * returns at once and cannot await or observe it.
 */
using NLog;
using System;
using System.Threading.Tasks;
using VPN_Base.Services;

namespace VPN_Base.Services
{
    using System.Windows;

    public class TestService
    {
        static TestService _instance = null;
        static readonly object _padlock = new object();
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static TestService Instance
        {
            get
            {
                lock (_padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new TestService();
                    }

                    return _instance;
                }
            }
        }

        public async void SimulateExceptionWithDelay()
        {
            // After the delay, the rest of the method runs on the captured synchronization
            // context. When called from the UI thread, the message box is therefore shown on that
            // thread.
            await Task.Delay(5000);

            try
            {
                throw new NotImplementedException();
            }
            catch (Exception ex)
            {
                LoggerService.Instance.Error(ex, null, true);
                MessageBox.Show(ex.ToString());
            }
        }
    }
}

/*
 * Polls the byte counters of the first network adapter whose description contains "tap" and raises
 * UsageUpdated with totals counted from the first nonzero reading. CollectUsage finds the adapter
 * through IsTapInterfacePresent, which also clears the baseline. It then starts a 50 ms timer
 * once, and each tick reads the IPv4 statistics while _isConnected is set. StopTrafficCollection
 * clears that flag and publishes a zero reading, but the timer keeps ticking without reporting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Timers;

namespace VPN_Base.Managers
{
    /// <summary>
    /// Byte counts since the baseline taken on the first nonzero tick, not the adapter's raw
    /// totals.
    /// </summary>
    public class NetworkUsageEventArgs
    {
        public long BytesSent { get; set; }
        public long BytesReceived { get; set; }
    }

    public class NetworkUsage
    {
        private static NetworkUsage _instance;
        private static readonly object _padlock = new object();

        private Timer _networkUsageTimer;
        private bool _isConnected;
        private List<NetworkInterface> UsedInterfaces = new List<NetworkInterface>();

        public static NetworkUsage Instance
        {
            get
            {
                lock (_padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new NetworkUsage();
                    }

                    return _instance;
                }
            }
        }

        public event EventHandler<NetworkUsageEventArgs> UsageUpdated;

        private NetworkInterface tapInterface;
        /// <summary>
        /// Raw adapter counters from the first nonzero tick; every reported value is subtracted
        /// from these.
        /// </summary>
        private long baseSent, baseReceived;
        private object lockObj = new object();
        private bool baseInitialized = false;
        /// <summary>
        /// The description is lowercased before matching, so any letter case of "tap" matches.
        /// Clearing baseInitialized makes the next tick take a new baseline, so totals restart at
        /// zero on each new collection.
        /// </summary>
        public bool IsTapInterfacePresent()
        {
            baseInitialized = false;
            NetworkInterface[] all = NetworkInterface.GetAllNetworkInterfaces();
            tapInterface = all.FirstOrDefault(ni => ni.Description.ToLower().Contains("tap"));

            if (tapInterface == null)
            {
                var details = string.Join("\n ", all.Select(x => "name " + x.Name + " desc " + x.Description));
                Services.LoggerService.Instance.Error(new NullReferenceException("No tap interface present in the following interface list " + details));
                return false;
            }
            else if (tapInterface != null)
            {
                Services.LoggerService.Instance.Info("TAP interface found: " + tapInterface.Name + " " + tapInterface.Description);
                return true;
            }
            return false;
        }

        public void CollectUsage()
        {
            if (!IsTapInterfacePresent())
            {
                return;
            }

            // The timer is built only once. Later calls reuse it and only set _isConnected again.
            if (_networkUsageTimer == null)
            {
                _networkUsageTimer = new Timer
                {
                    Interval = TimeSpan.FromMilliseconds(50).TotalMilliseconds
                };
                _networkUsageTimer.Elapsed += NetworkUsageTimer_Elapsed;
                _networkUsageTimer.Start();
            }

            _isConnected = true;
        }

        /// <summary>
        /// The timer is stopped while the counters are read and restarted in finally, so ticks
        /// never overlap, even when a read is slow or throws.
        /// </summary>
        private void NetworkUsageTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            (sender as Timer).Stop();

            try
            {
                if (_isConnected)
                {
                    var sent = tapInterface.GetIPv4Statistics().BytesSent;
                    var received = tapInterface.GetIPv4Statistics().BytesReceived;

                    // Ticks where both counters read zero are skipped, so the baseline is never
                    // taken from an adapter that has carried no traffic yet.
                    if (sent != 0 || received != 0)
                    {
                        lock (this.lockObj)
                        {
                            if (!this.baseInitialized)
                            {
                                this.baseSent = sent;
                                this.baseReceived = received;
                                this.baseInitialized = true;
                            }

                            // Example: a baseline of 1000 bytes sent and a current reading of 1500
                            // reports BytesSent as 500.
                            var networkArgs = new NetworkUsageEventArgs
                            {
                                BytesReceived = received - this.baseReceived,
                                BytesSent = sent - this.baseSent
                            };

                            UsageUpdated?.Invoke(this, networkArgs);
                        }
                    }
                }
            }
            finally
            {
                (sender as Timer).Start();
            }
        }

        /// <summary>
        /// The zero event lets listeners reset their display. Only reporting stops, because the
        /// timer is left running.
        /// </summary>
        public void StopTrafficCollection()
        {
            _isConnected = false;

            var networkArgs = new NetworkUsageEventArgs
            {
                BytesReceived = 0,
                BytesSent = 0
            };

            UsageUpdated?.Invoke(this, networkArgs);
        }
    }
}

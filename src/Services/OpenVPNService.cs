/*
 * A lock-guarded singleton that carries the connection-state event. Disconnect reports the
 * Disconnected state to the handlers attached at that moment.
 */
using System;
using VPN_Base.Utils;

namespace VPN_Base.Services
{
    public class ConnectionStateEventArgs
    {
        public ConnectionState State { get; set; }
    }

    public class OpenVPNService
    {
        static OpenVPNService _instance;
        static readonly object _padlock = new object();

        public static OpenVPNService Instance
        {
            get
            {
                lock (_padlock)
                {
                    // Created on first use; later calls return the same object.
                    if (_instance == null)
                    {
                        _instance = new OpenVPNService();
                    }

                    return _instance;
                }
            }
        }

        /// <summary>
        /// Handlers run synchronously on the thread that calls Disconnect, one after another.
        /// </summary>
        public event EventHandler<ConnectionStateEventArgs> ConnectionStateChanged;

        /// <summary>
        /// This library starts no tunnel program; disconnecting reports the Disconnected state.
        /// </summary>
        public void Disconnect(bool userInitiated)
        {
            // With no handlers attached, ?.Invoke raises nothing.
            ConnectionStateChanged?.Invoke(this, new ConnectionStateEventArgs { State = ConnectionState.Disconnected });
        }
    }
}

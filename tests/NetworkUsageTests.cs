using System;
using System.Collections.Concurrent;
using Stubs;
using VPN_Base.Managers;
using Xunit;

namespace VPN_Base.Tests
{
    public class NetworkUsageTests
    {
        [Fact]
        public void UsageOfTheTapAdapterIsReported()
        {
            var usage = NetworkUsage.Instance;
            Assert.False(usage.IsTapInterfacePresent());

            using (new TapAdapter())
            {
                Assert.True(usage.IsTapInterfacePresent());
                var updates = new BlockingCollection<NetworkUsageEventArgs>();
                EventHandler<NetworkUsageEventArgs> handler = (sender, e) => updates.Add(e);
                usage.UsageUpdated += handler;

                usage.CollectUsage();
                NetworkUsageEventArgs update;
                long first = -1;
                while (updates.TryTake(out update, TimeSpan.FromSeconds(5)))
                {
                    if (first < 0)
                    {
                        first = update.BytesReceived;
                    }
                    else if (update.BytesReceived > first)
                    {
                        break;
                    }
                }
                // On a timeout TryTake leaves update null, the lifted comparison is false, and the
                // assert fails.
                Assert.True(update?.BytesReceived > first);

                // Drains earlier reports so that the check below only sees what stopping raised.
                while (updates.TryTake(out _))
                {
                }
                usage.StopTrafficCollection();
                usage.UsageUpdated -= handler;

                Assert.Contains(updates, e => e.BytesReceived == 0 && e.BytesSent == 0);
            }
        }
    }
}

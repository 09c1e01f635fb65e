// Stand-in for the VPN's TAP adapter, a device this machine lacks. It makes a Linux tap device
// (named "vpntap0", so its name contains "tap") through /dev/net/tun, brings it up, and writes an
// Ethernet frame into it every 100 ms: the kernel counts each as received bytes on the device and
// drops it (a broadcast frame of the local experimental EtherType 0x88B5). It sends nothing to any
// address. Needs root. The device goes away when the stand-in ends.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class TapAdapter : IDisposable
    {
        const int O_RDWR = 2;
        const uint TUNSETIFF = 0x400454ca;
        const uint SIOCGIFFLAGS = 0x8913;
        const uint SIOCSIFFLAGS = 0x8914;
        const short IFF_UP = 0x1;
        const short IFF_TAP = 0x2;
        const short IFF_NO_PI = 0x1000;

        [DllImport("libc", SetLastError = true)]
        static extern int open(string path, int flags);

        [DllImport("libc", SetLastError = true)]
        static extern int socket(int domain, int type, int protocol);

        [DllImport("libc", SetLastError = true)]
        static extern int ioctl(int fd, uint request, byte[] ifreq);

        [DllImport("libc", SetLastError = true)]
        static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

        [DllImport("libc")]
        static extern int close(int fd);

        private readonly int _tun;
        private readonly Timer _writer;

        public string Name { get; }

        public TapAdapter(string name = "vpntap0")
        {
            Name = name;
            _tun = Check(open("/dev/net/tun", O_RDWR));

            var ifreq = new byte[40];
            Encoding.ASCII.GetBytes(name, 0, name.Length, ifreq, 0);
            BitConverter.GetBytes((short)(IFF_TAP | IFF_NO_PI)).CopyTo(ifreq, 16);
            Check(ioctl(_tun, TUNSETIFF, ifreq));

            var control = Check(socket(2, 2, 0));
            Check(ioctl(control, SIOCGIFFLAGS, ifreq));
            BitConverter.GetBytes((short)(BitConverter.ToInt16(ifreq, 16) | IFF_UP)).CopyTo(ifreq, 16);
            Check(ioctl(control, SIOCSIFFLAGS, ifreq));
            close(control);

            var frame = new byte[60];
            for (var i = 0; i < 6; i++)
            {
                frame[i] = 0xff;
            }
            frame[6] = 0x02;
            frame[12] = 0x88;
            frame[13] = 0xb5;
            _writer = new Timer(_ => write(_tun, frame, (IntPtr)frame.Length), null, 0, 100);
        }

        public static void Main(string[] args)
        {
            using (var adapter = new TapAdapter())
            {
                Console.WriteLine("TAP adapter stand-in " + adapter.Name + " is up; press Enter to remove it");
                Console.ReadLine();
            }
        }

        private static int Check(int result)
        {
            if (result < 0)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return result;
        }

        public void Dispose()
        {
            _writer.Dispose();
            close(_tun);
        }
    }
}

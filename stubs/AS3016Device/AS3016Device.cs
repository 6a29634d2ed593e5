// Stand-in for the serial devices: the AS3016 autosamplers and the 100-position tray (slave id 3)
// are not rebuilt. This serves their registers on a pseudo-terminal, with just enough behaviour
// for the module's waits.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace AS3016Device
{
    public sealed class AS3016Device : IDisposable
    {
        public const int TrayId = 3;

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern nint read(int fd, byte[] buffer, nint count);
        [DllImport("libc", SetLastError = true)] private static extern nint write(int fd, byte[] buffer, nint count);
        [DllImport("libc", SetLastError = true)] private static extern int poll(ref PollFd fd, uint count, int timeout);
        [DllImport("libc", SetLastError = true)] private static extern int close(int fd);

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        private const int O_RDWR = 2, O_NOCTTY = 0x100, POLLIN = 1;
        private readonly Dictionary<(int Id, int Address), short> registers = new();
        private readonly List<(int Id, int Address, int Value)> writes = new();
        private readonly int master;
        private readonly Thread thread;
        private volatile bool stopped;

        /// <summary>
        /// Opens a pseudo-terminal and links <paramref name="path"/> to its terminal side;
        /// <paramref name="settings"/> are initial register values, "id:address=value".
        /// </summary>
        public AS3016Device(string path, IEnumerable<string> settings)
        {
            foreach (var setting in settings)
            {
                var parts = setting.Split(':', '=');
                this[int.Parse(parts[0]), int.Parse(parts[1])] = short.Parse(parts[2]);
            }
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
            {
                throw new IOException($"pseudo-terminal: error {Marshal.GetLastWin32Error()}");
            }
            Path = path;
            File.Delete(path);
            File.CreateSymbolicLink(path, Marshal.PtrToStringAnsi(ptsname(master)));
            thread = new Thread(Serve) { IsBackground = true, Name = "AS3016Device" };
            thread.Start();
        }

        public string Path { get; }

        public short this[int id, int address]
        {
            get { lock (registers) return registers.GetValueOrDefault((id, address)); }
            set { lock (registers) registers[(id, address)] = value; }
        }

        /// <summary>
        /// The writes received so far, in order.
        /// </summary>
        public List<(int Id, int Address, int Value)> Writes
        {
            get { lock (writes) return writes.ToList(); }
        }

        private void Serve()
        {
            var frame = new List<byte>();
            var buffer = new byte[256];
            var pollFd = new PollFd { fd = master, events = POLLIN };
            while (!stopped)
            {
                // Without a reader on the terminal side the master reports a hang-up: wait for one.
                if (poll(ref pollFd, 1, 100) <= 0 || (pollFd.revents & POLLIN) == 0)
                {
                    Thread.Sleep(pollFd.revents == 0 ? 0 : 20);
                    continue;
                }
                var n = read(master, buffer, buffer.Length);
                if (n <= 0)
                {
                    Thread.Sleep(20);
                    continue;
                }
                frame.AddRange(buffer.Take((int)n));
                // Both requests used (read 3, write 6) are eight bytes; a frame that fails the
                // CRC is dropped one byte at a time until one fits.
                while (frame.Count >= 8)
                {
                    var request = frame.Take(8).ToArray();
                    if (!Crc(request.AsSpan(0, 6)).SequenceEqual(request[6..]))
                    {
                        frame.RemoveAt(0);
                        continue;
                    }
                    frame.RemoveRange(0, 8);
                    var reply = Answer(request);
                    if (reply != null)
                    {
                        write(master, reply, reply.Length);
                    }
                }
            }
        }

        private byte[] Answer(byte[] request)
        {
            int id = request[0], address = request[2] << 8 | request[3], word = (short)(request[4] << 8 | request[5]);
            if (request[1] == 3)
            {
                var reply = new List<byte> { request[0], 3, (byte)(2 * word) };
                for (var i = 0; i < word; i++)
                {
                    var value = this[id, address + i];
                    reply.Add((byte)(value >> 8));
                    reply.Add((byte)value);
                }
                reply.AddRange(Crc(reply.ToArray()));
                return reply.ToArray();
            }
            if (request[1] == 6)
            {
                this[id, address] = (short)word;
                lock (writes) writes.Add((id, address, word));
                Console.WriteLine($"write id={id} D{address}={word}");
                React(id, address, word);
                return request;
            }
            return null;
        }

        /// <summary>
        /// A run command (D150=2) steps the sampler's D2 through its injection, sampling (5) for 2 s
        /// plus the dwell before injection that D212 holds in tenths of a second; a tray move (D70=2)
        /// puts the bottle on the sampler named by D81 (161 front, 162 back) and off the one in D80.
        /// </summary>
        private void React(int id, int address, int value)
        {
            if (id != TrayId && address == 150 && value == 2)
            {
                Task.Run(async () =>
                {
                    foreach (var (state, tenths) in new[] { (1, 30), (5, 20 + this[id, 212]), (6, 20), (2, 10) })
                    {
                        this[id, 2] = (short)state;
                        await Task.Delay(tenths * 100);
                    }
                    this[id, 2] = 0;
                    this[id, 4] = 6;
                });
            }
            else if (id == TrayId && address == 70 && value == 2)
            {
                this[this[TrayId, 81] - 160, 10] = 1;
                this[this[TrayId, 80] - 160, 10] = 0;
            }
        }

        /// <summary>
        /// CRC-16 (start 0xFFFF, reflected polynomial 0xA001), high byte first as the module sends it.
        /// </summary>
        public static byte[] Crc(ReadOnlySpan<byte> data)
        {
            ushort crc = 0xFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (ushort)((crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1);
                }
            }
            return new[] { (byte)(crc >> 8), (byte)crc };
        }

        public void Dispose()
        {
            stopped = true;
            thread.Join();
            close(master);
            File.Delete(Path);
        }
    }
}

namespace Calabash.Plugin.ConsoleApp.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;

    /// <summary>
    /// Starts the stand-in daemon on a free port with the tests' rooms, and runs the built program
    /// against it as a process of its own.
    /// </summary>
    public class DaemonFixture : IDisposable
    {
        public const string Rooms =
            "Douyu 1 FansNum=0 Hot=5 Level=9\n" +
            "Douyu 1 FansNum=10 Hot=6 NobleOnlieCount=3\n" +
            "Douyu 2 FansNum=10\n" +
            "Huya 1 Hot=4 FansNum=1 UserCount=2 VipbarCount=999999999\n" +
            "Bilibili 1 Hot=4 FansNum=1 GiftScore=5 UserCount=2\n" +
            "YY 1 FansNum=4 UserCount=7\n" +
            "QQ.EGame 123!abc Hot=4 FansNum=6 UserCount=9\n";

        private readonly Process daemon;

        public DaemonFixture()
        {
            this.Folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(this.Folder, "rooms.txt"), Rooms);
            this.Address = "127.0.0.1:" + FreePort();
            this.daemon = this.Start("Calabash.Business.Daemon", "rooms.txt", this.Address);
            // The daemon says so once it listens.
            this.daemon.StandardOutput.ReadLine();
        }

        public string Folder { get; }

        public string Address { get; }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Runs the program from a new folder that holds result/ until it ends, and returns what it printed.
        /// </summary>
        public string Run(string platformId, string room, out string folder)
        {
            folder = Path.Combine(this.Folder, platformId + "_" + room);
            Directory.CreateDirectory(Path.Combine(folder, "result"));
            using (Process program = this.Start("Calabash.Plugin.ConsoleApp", platformId + " " + room, this.Address, folder))
            {
                if (!program.WaitForExit(30000))
                {
                    program.Kill();
                }
                return program.StandardOutput.ReadToEnd();
            }
        }

        /// <summary>
        /// Starts a built program; its standard input is kept open.
        /// </summary>
        public Process Start(string assembly, string arguments, string address, string folder = null)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, assembly + ".dll") + " " + arguments)
            {
                WorkingDirectory = folder ?? this.Folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            info.Environment["CALABASH_BUSINESS_DAEMON"] = address;
            return Process.Start(info);
        }

        public void Dispose()
        {
            this.daemon.Kill();
            this.daemon.Dispose();
            Directory.Delete(this.Folder, true);
        }
    }
}

namespace Calabash.Plugin.ConsoleApp.Tests
{
    using System.Diagnostics;
    using System.IO;
    using System.Net.Sockets;
    using Xunit;

    /// <summary>
    /// The program as it is started: platform and room as arguments, the stand-in daemon behind it.
    /// </summary>
    public class ProgramTests : IClassFixture<DaemonFixture>
    {
        private readonly DaemonFixture daemon;

        public ProgramTests(DaemonFixture daemon)
        {
            this.daemon = daemon;
        }

        // Each platform's filter and count; Douyu's first FansNum is 0 and its second Hot comes too
        // late, Huya's VIP count 999999999 is printed as 0, and 123!abc is saved as 123.
        [Theory]
        [InlineData("Douyu", "1", "1", "热度:5,关注:10,贵宾数:3")]
        [InlineData("Huya", "1", "1", "关注:1,热度:2,贵宾数:0")]
        [InlineData("Bilibili", "1", "1", "关注:1,礼物数:5,热度:2")]
        [InlineData("YY", "1", "1", "热度:7")]
        [InlineData("QQ.EGame", "123!abc", "123", "关注:6,热度:9")]
        public void PrintsAndSavesTheSummary(string platformId, string room, string roomId, string summary)
        {
            string output = this.daemon.Run(platformId, room, out string folder);

            Assert.Equal(summary + "\n", output);
            string saved = File.ReadAllText(Path.Combine(folder, "result", platformId + "_" + roomId + ".txt"));
            Assert.Equal(platformId + "," + roomId + "\n" + summary, saved);
        }

        [Fact]
        public void EndsOnTheFailureReport()
        {
            string output = this.daemon.Run("Douyu", "404", out string folder);

            Assert.Equal("与服务器连接失败\n", output);
            Assert.Empty(Directory.GetFiles(Path.Combine(folder, "result")));
        }

        [Fact]
        public void PrintsTheConnectionError()
        {
            string address = "127.0.0.1:" + DaemonFixture.FreePort();
            using (Process program = this.daemon.Start("Calabash.Plugin.ConsoleApp", "Douyu 1", address))
            {
                string output = program.StandardOutput.ReadLine();
                program.Kill();

                Assert.StartsWith(new SocketException((int)SocketError.ConnectionRefused).Message, output);
            }
        }
    }
}

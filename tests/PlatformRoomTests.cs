namespace Calabash.Plugin.ConsoleApp.Tests
{
    using System;
    using System.IO;
    using System.Threading;
    using Xunit;

    public class PlatformRoomTests : IClassFixture<DaemonFixture>
    {
        private readonly DaemonFixture daemon;

        public PlatformRoomTests(DaemonFixture daemon)
        {
            this.daemon = daemon;
        }

        // Douyu 2 never completes a summary, so the room stays open until it is closed.
        [Fact]
        public void CloseReachesTheService()
        {
            Environment.SetEnvironmentVariable("CALABASH_BUSINESS_DAEMON", this.daemon.Address);
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            PlatformRoom room = new PlatformRoom("Douyu", "2");

            room.Connect();
            room.Close();

            // SpinUntil gives up after 10 seconds, so a report that never arrives fails the
            // assertion below instead of hanging.
            SpinWait.SpinUntil(() => output.ToString().Contains("直播间已关闭"), 10000);
            Assert.Equal("直播间已关闭\n", output.ToString());
        }
    }
}

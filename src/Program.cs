/*
 * Takes a platform id and room name from the first two arguments, connects the room, schedules a
 * close, and waits on console input to keep the process running.
 */
using Calabash.Platform.Model;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Calabash.Plugin.ConsoleApp
{
    internal class Program
    {
        /// <param name="args">参数为平台标识和房间号</param>
        private static void Main(string[] args)
        {
            PlatformRoom room = new PlatformRoom(args[0], args[1]);
            Dictionary<string, Gift> gifts = new Dictionary<string, Gift>();
            room.Connect();
            Task.Factory.StartNew(() =>
            {
                // Waits 120000 ms, i.e. two minutes, before requesting the close.
                Thread.Sleep(120000);
                room.Close();
            });
            Console.ReadLine();
        }
    }


}

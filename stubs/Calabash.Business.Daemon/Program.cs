// A plain stand-in for the Calabash daemon service, which watches the live-streaming platforms and can't
// be had. It serves the rooms of a text file instead, one line a change: <platformId> <room> <Property>=<Value> ...
// It listens on CALABASH_BUSINESS_DAEMON (host:port, 127.0.0.1:9527 when unset).
namespace Calabash.Business.Daemon
{
    using Calabash.Platform.Model;
    using Calabash.Protocol.Common;
    using Calabash.Protocol.Daemon;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text.Json;
    using System.Threading;

    internal class Program
    {
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };

        /// <param name="args">参数为房间文件</param>
        private static void Main(string[] args)
        {
            List<string[]> changes = File.ReadAllLines(args[0])
                .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Where(words => words.Length > 1)
                .ToList();
            string address = Environment.GetEnvironmentVariable("CALABASH_BUSINESS_DAEMON");
            string[] hostPort = (string.IsNullOrEmpty(address) ? "127.0.0.1:9527" : address).Split(':');
            TcpListener listener = new TcpListener(IPAddress.Parse(hostPort[0]), int.Parse(hostPort[1]));
            listener.Start();
            Console.WriteLine("listening on " + listener.LocalEndpoint);
            while (true)
            {
                TcpClient tcp = listener.AcceptTcpClient();
                new Thread(() => Serve(tcp, changes)).Start();
            }
        }

        private static void Serve(TcpClient tcp, List<string[]> changes)
        {
            try
            {
                using (tcp)
                {
                    StreamReader reader = new StreamReader(tcp.GetStream());
                    StreamWriter writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true };
                    Send(writer, new WelcomeResp());
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        int space = line.IndexOf(' ');
                        switch (line.Substring(0, space))
                        {
                            case nameof(SelectRoomReq):
                                Send(writer, new SelectRoomResp());
                                break;
                            case nameof(ConnectRoomReq):
                                ConnectRoomReq req = JsonSerializer.Deserialize<ConnectRoomReq>(line.Substring(space + 1), Json);
                                List<string[]> room = changes.Where(words => words[0] == req.platformId && words[1] == req.room).ToList();
                                if (room.Count == 0)
                                {
                                    Send(writer, new ReportResp() { report = new Report() { Content = "与服务器连接失败" } });
                                }
                                foreach (string[] words in room)
                                {
                                    List<PropertyValue> items = words.Skip(2).Select(word => word.Split('=', 2))
                                        .Select(pair => new PropertyValue() { Property = pair[0], Value = pair[1] }).ToList();
                                    Send(writer, new PropertyValueChangeResp() { items = items });
                                }
                                break;
                            case nameof(CloseRoomReq):
                                Send(writer, new ReportResp() { report = new Report() { Content = "直播间已关闭" } });
                                break;
                        }
                    }
                }
            }
            catch (IOException)
            {
                // The program went away.
            }
        }

        private static void Send(StreamWriter writer, object message)
        {
            writer.WriteLine(message.GetType().Name + " " + JsonSerializer.Serialize(message, message.GetType(), Json));
        }
    }
}

// Stands in for the Calabash transport library, which can't be had: a small working replacement with
// only the members that the program calls. One message a line on a TCP connection: the message's type
// name, a space, its JSON.
namespace Calabash.Transport.Client
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Sockets;
    using System.Text.Json;
    using System.Threading;

    public interface ITransportClient<TReq, TResp>
    {
        void Connect();

        void SendMessage(TReq message);

        void AddHandler<T>(Action<T> handler) where T : TResp;

        void AddCommonHandler<T>(Action<T> handler);
    }

    public static class ClientHelper
    {
        /// <summary>
        /// The service's address, host:port, is read from the environment variable named after the
        /// service in upper case with dots as underscores.
        /// </summary>
        public static ITransportClient<TReq, TResp> GetClient<TReq, TResp>(string serviceName)
        {
            string address = Environment.GetEnvironmentVariable(serviceName.ToUpperInvariant().Replace('.', '_'));
            return new TransportClient<TReq, TResp>(string.IsNullOrEmpty(address) ? "127.0.0.1:9527" : address);
        }
    }

    public class TransportClient<TReq, TResp> : ITransportClient<TReq, TResp>
    {
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };

        private readonly string address;

        private readonly Dictionary<string, Action<string>> handlers = new Dictionary<string, Action<string>>();

        private StreamWriter writer;

        public TransportClient(string address)
        {
            this.address = address;
        }

        public void Connect()
        {
            string[] hostPort = this.address.Split(':');
            TcpClient tcp = new TcpClient();
            tcp.Connect(hostPort[0], int.Parse(hostPort[1]));
            this.writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true };
            StreamReader reader = new StreamReader(tcp.GetStream());
            // A background thread, so that the end of Main ends the process.
            new Thread(() => this.Read(reader)) { IsBackground = true }.Start();
        }

        public void SendMessage(TReq message)
        {
            lock (this.writer)
            {
                this.writer.WriteLine(message.GetType().Name + " " + JsonSerializer.Serialize(message, message.GetType(), Json));
            }
        }

        public void AddHandler<T>(Action<T> handler) where T : TResp
        {
            this.AddCommonHandler(handler);
        }

        public void AddCommonHandler<T>(Action<T> handler)
        {
            this.handlers[typeof(T).Name] = json => handler(JsonSerializer.Deserialize<T>(json, Json));
        }

        private void Read(StreamReader reader)
        {
            string line;
            while ((line = ReadLine(reader)) != null)
            {
                int space = line.IndexOf(' ');
                if (this.handlers.TryGetValue(line.Substring(0, space), out Action<string> handler))
                {
                    handler(line.Substring(space + 1));
                }
            }
        }

        /// <summary>
        /// The next line, or null once the connection is closed or reset.
        /// </summary>
        private static string ReadLine(StreamReader reader)
        {
            try
            {
                return reader.ReadLine();
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}

/*
 * Connects to a daemon transport for one platform room, drives the room handshake through message
 * handlers, and prints and saves a single summary of selected room figures. Connect moves the
 * status from Ready or Closed to Connecting, and the first use of Client builds the client, with
 * handlers registered before it is stored. A welcome triggers the platform list and room selection
 * requests, and the selection reply triggers the connect request. Property updates are filtered
 * per platform into ConsoleInfo, which gathers values in a shared dictionary and ends the process
 * once it has enough.
 */
namespace Calabash.Plugin.ConsoleApp
{
    using Calabash.Platform.Model;
    using Calabash.Protocol.Common;
    using Calabash.Protocol.Daemon;
    using Calabash.Transport.Client;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    public class PlatformRoom
    {
        private readonly string platformId;
        private readonly string roomName;

        /// <summary>
        /// Transitions are checked under lock(this): Connect proceeds only from Ready or Closed,
        /// and Close only from Open.
        /// </summary>
        private PlatformRoom.RoomStatus status;

        private readonly StreamWriter log;

        public PlatformRoom(string platformId, string roomName)
        {
            this.platformId = platformId;
            this.roomName = roomName;
            this.status = PlatformRoom.RoomStatus.Ready;
        }

        private void WriteLog(string str)
        {
            log.WriteLine(str);
            log.Flush();
        }

        private ITransportClient<IDaemonReqMessage, IDaemonRespMessage> client = null;

        /// <summary>
        /// 传输服务
        /// </summary>
        internal ITransportClient<IDaemonReqMessage, IDaemonRespMessage> Client
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once the client exists,
                // and the inner check stops two threads that both saw null from building two
                // clients.
                if (client == null)
                {
                    lock (this)
                    {
                        if (client == null)
                        {
                            Initialize(ClientHelper.GetClient<IDaemonReqMessage, IDaemonRespMessage>("Calabash.Business.Daemon"));
                        }
                    }
                }
                return client;
            }
        }

        /// <summary>
        /// Maps each property name to the first nonzero value seen, across every
        /// PropertyValueChangeResp; nothing removes entries, so each property is recorded at most
        /// once.
        /// </summary>
        private readonly Dictionary<string, string> dic = new Dictionary<string, string>();
        /// <summary>
        /// Handlers are attached before the client is stored in the field, so any caller that sees
        /// a non-null client sees it with its handlers in place.
        /// </summary>
        private void Initialize(ITransportClient<IDaemonReqMessage, IDaemonRespMessage> client)
        {
            // Each request depends on the previous reply: welcome leads to selection, and the
            // selection reply leads to the connect request.
            client.AddCommonHandler<WelcomeResp>((x) =>
            {
                //获取平台支持列表
                client.SendMessage(new GetSupportPlatformListReq());
                //选择直播间
                client.SendMessage(new SelectRoomReq() { platformId = this.platformId, roomId = this.roomName });
            });

            //选择直播间结果
            client.AddHandler<SelectRoomResp>((x) =>
            {
                client.SendMessage(new ConnectRoomReq() { platformId = this.platformId, room = this.roomName });
            });

            //信息采集结果
            client.AddHandler<ReportResp>((x) =>
            {
                //控制台输出
                Console.WriteLine(x.report.Content);
                // A report whose text exactly equals this message ends the process at once,
                // without Close or a result file.
                if (x.report.Content == "与服务器连接失败")
                {
                    Process.GetCurrentProcess().Kill();
                }
            });

            client.AddHandler<PropertyValueChangeResp>((x) =>
            {
                // Platform ids match exactly and case-sensitively, and each branch passes
                // ConsoleInfo the number of properties it filters, so output needs all of them
                // nonzero; any other id produces no output.
                if (platformId == "Douyu")
                {
                    var list = x.items.Where(p => p.Property == "FansNum" || p.Property == "Hot" || p.Property == "NobleOnlieCount").ToList();
                    foreach (PropertyValue pro in list)
                    {
                        this.ConsoleInfo(pro, 3);
                    }

                }
                if (platformId == "Huya")
                {
                    var list = x.items.Where(p => p.Property == "FansNum" || p.Property == "VipbarCount" || p.Property == "UserCount").ToList();
                    foreach (PropertyValue pro in list)
                    {
                        this.ConsoleInfo(pro, 3);

                    }
                }
                if (platformId == "Bilibili")
                {
                    var list = x.items.Where(p => p.Property == "FansNum" || p.Property == "GiftScore" || p.Property == "UserCount").ToList();
                    foreach (PropertyValue pro in list)
                    {
                        this.ConsoleInfo(pro, 3);
                    }
                }
                if (platformId == "YY")
                {
                    var list = x.items.Where(p => p.Property == "UserCount").ToList();
                    foreach (PropertyValue pro in list)
                    {
                        this.ConsoleInfo(pro, 1);
                    }
                }
                if (platformId == "QQ.EGame")
                {
                    var list = x.items.Where(p => p.Property == "FansNum" || p.Property == "UserCount").ToList();
                    foreach (PropertyValue pro in list)
                    {
                        this.ConsoleInfo(pro, 2);
                    }
                }
            });

            this.client = client;
        }

        public enum RoomStatus
        {
            Ready,
            Connecting,
            Open,
            Closeing,
            Closed
        }


        /// <summary>
        /// 连接房间
        /// </summary>
        public void Connect()
        {
            lock (this)
            {
                // Connecting and Open block a second Connect; only the status change is locked, so
                // the network connect runs outside the lock.
                if ((this.status != PlatformRoom.RoomStatus.Ready) && (this.status != PlatformRoom.RoomStatus.Closed))
                {
                    return;
                }
                this.status = PlatformRoom.RoomStatus.Connecting;
            }
            try
            {
                this.Client.Connect();
                this.status = PlatformRoom.RoomStatus.Open;
            }
            catch (Exception e)
            {
                // On failure only the message is printed and the status stays Connecting, so later
                // Connect calls return without trying again.
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// 关闭房间
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                // Only an Open room sends a close request; Connect sets Open once the client has
                // connected.
                if (this.status != PlatformRoom.RoomStatus.Open)
                {
                    return;
                }
                this.status = PlatformRoom.RoomStatus.Closeing;
            }
            //请求关闭房间
            this.Client.SendMessage(new CloseRoomReq());
        }

        /// <summary>
        /// Keeps the first nonzero value per property and, once the dictionary holds len entries,
        /// prints a labelled line, writes it to a result file and kills the process. For Huya with
        /// len 3: FansNum 10, UserCount 0 (skipped), VipbarCount 999999999 and UserCount 50 give
        /// three entries, and VipbarCount is printed as 0.
        /// </summary>
        public void ConsoleInfo(PropertyValue pro, int len)
        {
            // A value of exactly "0" counts as not yet known, so a later nonzero value for that
            // property can still be added.
            if (pro.Value != "0" && !dic.ContainsKey(pro.Property))
            {
                dic.Add(pro.Property, pro.Value);
                // The check is equality, so len must equal the number of distinct properties the
                // caller filters; a larger len never produces output.
                if (dic.Count == len)
                {
                    string consoleStr = "";
                    foreach (KeyValuePair<string, string> item in dic)
                    {
                        switch (item.Key)
                        {
                            case "FansNum":
                                consoleStr += "关注:" + item.Value + ",";
                                break;
                            case "Hot":
                                consoleStr += "热度:" + item.Value + ",";
                                break;
                            case "NobleOnlieCount":
                                consoleStr += "贵宾数:" + item.Value + ",";
                                break;
                            case "VipbarCount":
                                // Only this exact value is replaced with 0; every other value is
                                // printed as it is.
                                string num = item.Value == "999999999" ? "0" : item.Value;
                                consoleStr += "贵宾数:" + num + ",";
                                break;
                            case "UserCount":
                                // UserCount uses the same label as Hot.
                                consoleStr += "热度:" + item.Value + ",";
                                break;

                            case "GiftScore":
                                consoleStr += "礼物数:" + item.Value + ",";
                                break;
                            default:
                                break;
                        }
                    }
                    // Removes the comma left after the last label, e.g. "关注:10,热度:50," becomes
                    // "关注:10,热度:50".
                    consoleStr = consoleStr.Trim(',');
                    Console.WriteLine(consoleStr);
                    // The room id is the part before the first '!', e.g. "123!abc" gives "123"; a
                    // name without '!' is used whole.
                    string roomid = roomName.Contains("!") ? roomName.Split('!')[0] : roomName;
                    // The path is relative to the working directory, and WriteAllText throws if
                    // the result directory does not exist, so the process is not killed here.
                    System.IO.File.WriteAllText(string.Format("result/{0}_{1}.txt", platformId, roomid), platformId + "," + roomid + "\n" + consoleStr);
                    // Ending the process here means Main never returns from Console.ReadLine.
                    Process.GetCurrentProcess().Kill();
                }
            }
        }
    }
}

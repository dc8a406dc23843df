// Stands in for the Calabash protocol libraries, which can't be had: the messages that the program and
// the stand-in daemon exchange, with only the members that they use.
namespace Calabash.Protocol.Common
{
    public class WelcomeResp
    {
    }
}

namespace Calabash.Protocol.Daemon
{
    using Calabash.Platform.Model;
    using System.Collections.Generic;

    public interface IDaemonReqMessage
    {
    }

    public interface IDaemonRespMessage
    {
    }

    public class GetSupportPlatformListReq : IDaemonReqMessage
    {
    }

    public class SelectRoomReq : IDaemonReqMessage
    {
        public string platformId;
        public string roomId;
    }

    public class SelectRoomResp : IDaemonRespMessage
    {
    }

    public class ConnectRoomReq : IDaemonReqMessage
    {
        public string platformId;
        public string room;
    }

    public class CloseRoomReq : IDaemonReqMessage
    {
    }

    public class Report
    {
        public string Content { get; set; }
    }

    public class ReportResp : IDaemonRespMessage
    {
        public Report report;
    }

    public class PropertyValueChangeResp : IDaemonRespMessage
    {
        public List<PropertyValue> items;
    }
}

namespace Calabash.Platform.Model
{
    public class PropertyValue
    {
        public string Property { get; set; }
        public string Value { get; set; }
    }

    public class Gift
    {
    }
}

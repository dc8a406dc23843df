/*
 * Plain data holders for per-platform room figures, with every figure stored as a string and each
 * platform type deriving from a base that carries only a console flag.
 */
namespace Calabash.Plugin.ConsoleApp.Model
{
    public class BaseInfo
    {
        /// <summary>
        /// This is the only member the types share; figures such as FansNum are declared separately
        /// on each platform type.
        /// </summary>
        public bool IsConsole { get; set; }
    }

    public class BilibiliInfo : BaseInfo
    {
        public string FansNum { get; set; }
        public string UserCount { get; set; }
        public string GiftScore { get; set; }

    }
    public class DouyuInfo : BaseInfo
    {
        public string FansNum { get; set; }
        public string Hot { get; set; }
        public string NobleOnlieCount { get; set; }
    }
    public class HuyaInfo : BaseInfo
    {
        public string FansNum { get; set; }
        public string UserCount { get; set; }
        public string VipbarCount { get; set; }
    }

    public class QQGameInfo : BaseInfo
    {
        public string UserCount { get; set; }
        public string FansNum { get; set; }
    }

    public class YYInfo : BaseInfo
    {
        public string UserCount { get; set; }
    }
}

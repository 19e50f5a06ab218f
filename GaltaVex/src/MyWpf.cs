using System.Configuration;

namespace GaltaVex
{
    /// <summary>
    /// 服务器地址与软件名称：地址和端口取自 App.config 的 appSettings（ServerIP、ServerPort）。
    /// </summary>
    public static class MyWpf
    {
        public static string SoftName
        {
            get { return "GaltaVex"; }
        }

        public static string ServerIP
        {
            get { return ConfigurationManager.AppSettings["ServerIP"]; }
        }

        public static int ServerPort
        {
            get { return int.Parse(ConfigurationManager.AppSettings["ServerPort"]); }
        }

        /// <summary>
        /// 群没有直播地址时播放的默认直播流：取自 App.config 的 appSettings（LiveUrl）。
        /// </summary>
        public static string LiveUrl
        {
            get { return ConfigurationManager.AppSettings["LiveUrl"]; }
        }
    }
}

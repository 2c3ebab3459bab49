using System;
using System.IO;

namespace CalvoTro.core.utils
{
    /// <summary>
    /// 程序共享配置.
    /// </summary>
    public class LannevikConfig
    {
        // 安装目录, every installed path is built from it.
        public static string INSTALL_DIR = "";

        // The "ollama pull ..." command of the chosen model.
        public static string DP_CHOSE = "";

        // WebView2 user-data folder.
        public static string WEB_CACHE_DIR = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalvoTro", "WebCache");
    }
}

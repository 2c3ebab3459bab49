using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CalvoTro.core.utils
{
    /// <summary>
    /// key=value settings, kept in one text file beside the program.
    /// </summary>
    public class InITools
    {
        static string CONF_FILE = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.ini");

        /// <summary>
        /// The value of key, or "" if it was never written.
        /// </summary>
        public static string ReadConf(string key)
        {
            if (!File.Exists(CONF_FILE))
            {
                return "";
            }
            foreach (string line in File.ReadAllLines(CONF_FILE, Encoding.UTF8))
            {
                if (line.StartsWith(key + "="))
                {
                    return line.Substring(key.Length + 1);
                }
            }
            return "";
        }

        /// <summary>
        /// Sets key to value, keeping the other keys.
        /// </summary>
        public static void WriteConf(string key, string value)
        {
            List<string> lines = new List<string>();
            if (File.Exists(CONF_FILE))
            {
                foreach (string line in File.ReadAllLines(CONF_FILE, Encoding.UTF8))
                {
                    if (!line.StartsWith(key + "="))
                    {
                        lines.Add(line);
                    }
                }
            }
            lines.Add(key + "=" + value);
            File.WriteAllLines(CONF_FILE, lines, Encoding.UTF8);
        }
    }
}

/*
 * Window that hosts a WebView2 browser pointed at a given URL and acts on JSON messages the page
 * posts back. The constructor starts the asynchronous browser setup without waiting, so navigation
 * begins after the constructor returns. Each message carries a numeric cmd: 8 and 9 open a child
 * PopWindow, normal or maximized; 99 closes this window; 100 opens WindowInstall and closes this
 * one; 101 launches the installed programs. Each PopWindow tracks at most one child and closes the
 * old one before opening a replacement.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using CalvoTro.core.utils;
using Newtonsoft.Json.Linq;

namespace CalvoTro.core.gbox
{
    /// <summary>
    /// 弹窗
    /// </summary>
    internal class PopWindow : Window
    {
        WebView2 webView = null;
        string url = null;
        /// <summary>
        /// The child window opened by cmd 8 or 9.
        /// </summary>
        PopWindow popWindow = null;

        /// <summary>
        /// isMax only sets the initial window state. Width and height still become the size the
        /// window returns to when restored.
        /// </summary>
        public PopWindow(string url, int width, int height, bool isMax = false)
        {
            this.Title = "";
            this.Width = width;
            this.Height = height;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.url = url;

            if (isMax)
            {
                WindowState = WindowState.Maximized; //window高度和宽度最大化
            }
            else
            {
                WindowState = WindowState.Normal;    
            }

            // Not awaited. Errors are caught inside initWeb and shown in a message box.
            this.initWeb();
        }

        async Task<string> initWeb()
        {
            try
            {
                webView = new WebView2();
                this.AddChild(webView);
                // Browser data goes under WEB_CACHE_DIR. The null first argument lets WebView2
                // choose its default runtime.
                CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, LannevikConfig.WEB_CACHE_DIR, null);
                await webView.EnsureCoreWebView2Async(env);
                // Ticks count 100 ns units, so dividing by 1e9 and rounding gives a number that
                // changes once every 100 seconds. For example, 638,000,000,000,000,000 ticks
                // becomes "638000000". It is appended as key, so the query string changes over
                // time.
                webView.CoreWebView2.Navigate(url + "?key=" + Math.Round(DateTime.Now.Ticks / 1000000000.0, 0).ToString());
                webView.WebMessageReceived += CoreWebView2_WebMessageReceived;
                return "ok";
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
                return err.Message;
            }
        }

        /// <summary>
        /// WebMessageAsJson must be a JSON object with an integer cmd. A posted plain string, a
        /// missing cmd or a value that cannot be read as an integer throws inside the try and is
        /// only logged. Unknown cmd values are ignored.
        /// </summary>
        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            Console.WriteLine("--->> " + e.WebMessageAsJson);
            try
            {
                JObject jo = JObject.Parse(e.WebMessageAsJson);
                int cmd = jo.GetValue("cmd").Value<int>();
                if (cmd == 8)
                {
                    openNewWindow(jo);
                }
                else if (cmd == 9)
                {
                    openNewWindowMax(jo);
                }
                else if (cmd == 99)
                {
                    this.Close();
                }
                else if (cmd == 100)
                {
                    // The new window is shown before this one closes.
                    WindowInstall aWin = new WindowInstall();
                    aWin.Show();
                    this.Close();
                }
                else if (cmd == 101)
                {
                    // 启动ollama.
                    this.startOllama();
                }
            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
            }

        }

        /// <summary>
        /// Starts the client before the list command, the reverse of the order used by the start
        /// button in InstallOK.
        /// </summary>
        void startOllama()
        {
            this.runChatBox();
            this.runOllama();
        }

        /// <summary>
        /// Re-reads INSTALL_DIR from the DP key. Because startOllama calls this first, runOllama
        /// then sees the reloaded folder.
        /// </summary>
        void runChatBox()
        {
            try
            {
                LannevikConfig.INSTALL_DIR = InITools.ReadConf("DP");

                string installDir = System.IO.Path.Combine(LannevikConfig.INSTALL_DIR, "deepseeksrc\\Chatbox");
                Process process = Process.Start(new ProcessStartInfo
                {
                    FileName = "Chatbox.exe",
                    WorkingDirectory = installDir
                });
                if (process != null)
                {
                    Console.WriteLine("Chatbox start ok");
                }
            }
            catch (Exception err)
            {
                Console.WriteLine("Chatbox start err : " + err.Message);
            }
        }

        /// <summary>
        /// Runs "list" hidden in the platform folder. Close frees the handle without stopping the
        /// program.
        /// </summary>
        void runOllama()
        {

            try
            {
                string installDir = System.IO.Path.Combine(LannevikConfig.INSTALL_DIR, "Ollama");
                Process process = Process.Start(new ProcessStartInfo
                {
                    FileName = "ollama.exe",
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Arguments = "list",
                    WorkingDirectory = installDir
                });
                if (process != null)
                {
                    Console.WriteLine("ollama start ok");
                    process.Close();
                }
            }
            catch (Exception err)
            {
                Console.WriteLine("ollamaclient start err : " + err.Message);
            }

        }

        void openNewWindow(JObject jo)
        {
            string url = jo.GetValue("url").Value<string>();
            int width = jo.GetValue("width").Value<int>();
            int height = jo.GetValue("height").Value<int>();

            if (this.popWindow == null)
            {
                this.popWindow = new PopWindow(url, width, height);
                this.popWindow.Show();
            }
            else
            {
                this.popWindow.Close();
                this.popWindow = new PopWindow(url, width, height);
                this.popWindow.Show();
            }
        }

        /// <summary>
        /// Only url is read. The 800 by 600 size becomes the restore size behind the maximized
        /// state.
        /// </summary>
        void openNewWindowMax(JObject jo)
        {
            string url = jo.GetValue("url").Value<string>();

            if (this.popWindow == null)
            {
                this.popWindow = new PopWindow(url, 800, 600, true);
                this.popWindow.Show();
            }
            else
            {
                this.popWindow.Close();
                this.popWindow = new PopWindow(url, 800, 600, true);
                this.popWindow.Show();
            }
        }
    }
}

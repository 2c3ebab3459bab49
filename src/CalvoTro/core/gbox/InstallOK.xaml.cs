/*
 * Completion window shown after an install finishes. It offers four image buttons: start the
 * installed programs, open another window, open the bundled PDF guide, and open a help page in a
 * PopWindow. updateBtnEvent gives each button a hand cursor, a slight fade on hover and its click
 * handler.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CalvoTro.core.utils;
using Newtonsoft.Json.Linq;

namespace CalvoTro.core.gbox
{
    /// <summary>
    /// InstallOK.xaml 的交互逻辑
    /// </summary>
    public partial class InstallOK : Window
    {

        /// <summary>
        /// The help window currently open from here. Each help click closes it and replaces it with
        /// a new one; it is never reused.
        /// </summary>
        PopWindow popWindow = null;//弹出窗口.

        public InstallOK()
        {
            InitializeComponent();
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            this.updateBtnEvent(this.btnKefu, new MouseButtonEventHandler(this.clickBtnKefu));
            this.updateBtnEvent(this.btnStart, new MouseButtonEventHandler(this.clickBtnStart));
            this.updateBtnEvent(this.btnOther, new MouseButtonEventHandler(this.clickBtnOther));
            this.updateBtnEvent(this.btnRead, new MouseButtonEventHandler(this.clickBtnRead));

        }


        /// <summary>
        /// 启动程序按钮.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void clickBtnStart(object sender, MouseButtonEventArgs e)
        {
            // Runs the platform's list command first, then starts the client.
            this.runOllama();
            this.runChatBox();
        }


        void clickBtnOther(object sender, MouseButtonEventArgs e)
        {
            Win4other aWin = new Win4other();
            aWin.Show();
        }

        void clickBtnRead(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Re-reads the install folder from the config key DP before building the guide
                // path. Any failure, such as a missing file, is only logged.
                LannevikConfig.INSTALL_DIR = InITools.ReadConf("DP");
                string pdfPath = System.IO.Path.Combine(LannevikConfig.INSTALL_DIR, @"deepseeksrc\安装教程(必读).pdf");
                Process.Start(pdfPath);
            }
            catch (Exception err)
            {
                Console.Out.WriteLine("open pdf err : " + err.Message);
            }

        }

        void clickBtnKefu(object sender, MouseButtonEventArgs e)
        {
            JObject jot = new JObject();
            jot.Add("url", "https://help.example/box/myqa.html");//帮助窗口.
            jot.Add("width", 1080);
            jot.Add("height", 850);
            this.openNewWindow(jot);
        }

        /// <summary>
        /// Expects url, width and height in the object; if a key is missing, GetValue returns null
        /// and the read throws. Any previous window is closed first, so only the newest one is
        /// tracked.
        /// </summary>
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
        /// Hovering lowers the opacity to 0.95 and leaving restores it to 1. The handler fires when
        /// the left button is pressed, not when it is released.
        /// </summary>
        void updateBtnEvent(Image btn, MouseButtonEventHandler handler)
        {
            btn.Cursor = Cursors.Hand;
            btn.MouseEnter += (sender, e) =>
            {
                btn.Opacity = 0.95;
            };
            btn.MouseLeave += (sender, e) =>
            {
                btn.Opacity = 1;
            };
            btn.MouseLeftButtonDown += handler;
        }


        void runChatBox()
        {
            try
            {
                // Reloads INSTALL_DIR from the DP config key before building the client folder
                // path.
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
        /// Runs the executable with the argument "list" in a hidden window. Close only releases the
        /// Process handle and leaves the program running. It uses INSTALL_DIR as it is currently
        /// set and does not re-read the config.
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
    }
}

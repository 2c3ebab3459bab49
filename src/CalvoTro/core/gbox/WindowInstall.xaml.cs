/*
 * Runs the installer window where the user picks a model option, reviews its size and hardware
 * needs, and chooses an install folder. Picking an option fills the requirement labels, and
 * picking a folder shows its free space. On install, the window stores the chosen pull command and
 * folder in the static LannevikConfig fields, saves the folder to config under "DP", opens DpWork
 * and closes itself. A help image opens a single reusable popup window.
 */
using CalvoTro.core.pc;
using CalvoTro.core.utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
namespace CalvoTro.core.gbox
{
    /// <summary>
    /// WindowInstall.xaml 的交互逻辑
    /// </summary>
    public partial class WindowInstall : Window
    {

        private PopWindow popWindow;
        public WindowInstall()
        {
            // Runs whenever the window is constructed, so INIT is written as "1" even if the user
            // closes without installing.
            InITools.WriteConf("INIT", "1");
            InitializeComponent();
            ResizeMode = System.Windows.ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            cBox.ItemsSource = new List<string> { "DeepSeek - R1 - 1.5B (推荐)", "DeepSeek - R1 - 7B", "DeepSeek - R1 - 8B" };
            // The handler is attached before SelectedIndex is set, so selecting index 0 raises
            // SelectionChanged and fills the labels for the default option.
            cBox.SelectionChanged += CBox_SelectionChanged;
            cBox.SelectedIndex = 0;

            txtInputDir.Text = "";
            // With the box disabled, a path can only come from the folder dialog.
            txtInputDir.IsEnabled = false;

            btnDir.Click += BtnDir_Click;
            btnInstall.Click += BtnInstall_Click;

            labCanUse.Content = "";

            updateBtnEvent(btnKefu, clickBtnKefu);
        }
        /// <summary>
        /// Each call adds new handlers, so calling it twice on one image would fire the click
        /// handler twice.
        /// </summary>
        private void updateBtnEvent(System.Windows.Controls.Image btn, MouseButtonEventHandler handler)
        {
            btn.Cursor = Cursors.Hand;
            btn.MouseEnter += delegate (object sender, MouseEventArgs e)
            {
                btn.Opacity = 0.95;
            };
            btn.MouseLeave += delegate (object sender, MouseEventArgs e)
            {
                btn.Opacity = 1;
            };
            btn.MouseLeftButtonDown += handler;


        }


        private void clickBtnKefu(object sender, MouseButtonEventArgs e)
        {
            
            JObject jparam = new JObject();
            jparam.Add("url", "https://support.example/box/myqa.html");
            jparam.Add("width", 1080);
            jparam.Add("height", 850);

            openNewWindow(jparam);


        }


        /// <summary>
        /// Keeps at most one popup: an existing one is closed and replaced by a new one rather than
        /// reused.
        /// </summary>
        private void openNewWindow(JObject j)
        {
            string url = j.GetValue("url").Value<string>();
            int width = j.GetValue("width").Value<int>();
            int height = j.GetValue("height").Value<int>();


            if (popWindow == null)
            {
                popWindow = new PopWindow(url, width, height, false);
                popWindow.Show();
                return;
            }

            popWindow.Close();
            popWindow = new PopWindow(url, width, height, false);
            popWindow.Show();

        }
        private void CBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Matching is by display text, so these strings must stay identical to the list in the
            // constructor and the checks in BtnInstall_Click; text that matches none leaves the
            // labels as they were.
            if (cBox.SelectedItem.ToString() == "DeepSeek - R1 - 1.5B (推荐)")
            {
                labNeed.Content = " 1.1 GB";
                labHard1.Content = " 大小 1.10 GB | CPU 4核";
                labHard2.Content = " 内存 8 GB+ | 显示 非必须";

            }
            else if (cBox.SelectedItem.ToString() == "DeepSeek - R1 - 7B")
            {
                labNeed.Content = " 4.7 GB";
                labHard1.Content = " 大小 4.70 GB | CPU 4核";
                labHard2.Content = " 内存 24 GB+ | 显示 非必须";

            }
            else if (cBox.SelectedItem.ToString() == "DeepSeek - R1 - 8B")
            {
                labNeed.Content = " 4.9 GB";
                labHard1.Content = " 大小 4.90 GB | CPU 8核";
                labHard2.Content = " 内存 32 GB+ | 显示 非必须";

            }

        }
        private void BtnDir_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.Description = "请选择安装目录";
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.txtInputDir.Text = dlg.SelectedPath;
                // Only shows the free space and does not compare it with the size the chosen
                // option needs.
                var useSize = SoftMgr.getInstance().getInstallDirCanUseSize(this.txtInputDir.Text);
                labCanUse.Content = " " + useSize.ToString() + " GB";
            }
        }

        private void BtnInstall_Click(object sender, RoutedEventArgs e)
        {
            string txteDir = txtInputDir.Text;
            // This is the only check on the folder before installing.
            if (txteDir.Length == 0)
            {
                System.Windows.MessageBox.Show("请选择安装目录！", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            var chose = cBox.SelectedItem.ToString();
            // If no text matches, DP_CHOSE keeps whatever value it held before.
            if (chose == "DeepSeek - R1 - 1.5B (推荐)")
            {
                LannevikConfig.DP_CHOSE = "ollama pull deepseek-r1:1.5b";
            }  
            else if (chose == "DeepSeek - R1 - 7B")
            {
                LannevikConfig.DP_CHOSE = "ollama pull deepseek-r1:7b";
            }
            else if (chose == "DeepSeek - R1 - 8B")
            {
                LannevikConfig.DP_CHOSE = "ollama pull deepseek-r1:8b";
            }

            LannevikConfig.INSTALL_DIR = txteDir;
            InITools.WriteConf("DP", LannevikConfig.INSTALL_DIR);

            // DpWork is shown before this window closes, and it reads the values set above from
            // LannevikConfig.
            DpWork enRunning = new DpWork();
            enRunning.Show();
            Close();

        }
    }
}

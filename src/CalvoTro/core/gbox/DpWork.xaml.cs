/*
 * Drives a one-window installer as a chain of numbered steps: download an archive, extract it, set
 * up a client with its config and a desktop shortcut, run a silent platform setup, run a console
 * command, then finish. A background loop takes step codes from workQueue and starts each step on
 * its own task. Each step enqueues the next code when it succeeds, so the queue carries the order
 * rather than direct calls between methods. A second loop animates the status label from nowStep
 * every 100 ms until isFinish is set. UI writes from background threads go through the Dispatcher.
 * failWork and finishWork set the flags that decide whether the window may close and whether the
 * completion dialog appears.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ICSharpCode.SharpZipLib.Zip;
using IWshRuntimeLibrary;
using CalvoTro.core.utils;
using Microsoft.Win32;
using File = System.IO.File;

namespace CalvoTro.core.gbox
{
    /// <summary>
    /// DpWork.xaml 的交互逻辑
    /// </summary>
    public partial class DpWork : Window
    {

        /// <summary>
        /// Set by every constructor call. The step methods and dispatcher delegates reach the
        /// controls through this reference, so it always points at the most recently built window.
        /// </summary>
        public static DpWork instance;

        /// <summary>
        /// Starts both background loops and queues step 101, so constructing the window is all it
        /// takes to begin the install.
        /// </summary>
        public DpWork()
        {
            instance = this;
            InitializeComponent();

            // Code 11 shows only img01a. The constructor already runs on the UI thread, which
            // showImgView needs because it touches controls.
            this.showImgView(11);

            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // While neither flag is set the install is still running, so Closing is cancelled and
            // a message is shown. After finishWork the completion dialog opens modally, so closing
            // waits until the user dismisses it. After failWork the window simply closes.
            this.Closing += (sender, e) =>
            {
                if (this.isFinish == false && this.isFail == false)
                {
                    e.Cancel = true;
                    MessageBox.Show("正在安装，请稍后再试！");
                }
                else if (this.isFinish)
                {
                    //关闭启动界面
                    InstallOK okWin = new InstallOK();
                    okWin.ShowDialog();
                }
            };


            //核心工作线程
            Task.Run(() =>
            {
                // Consumer side of workQueue. It polls every 100 ms while the queue is empty and
                // never exits. Each dequeued code is handed to a new task, so this loop never
                // blocks on a step. A code with no branch below is consumed, and only nowStep
                // changes.
                while (true)
                {
                    if (this.workQueue.Count > 0)
                    {
                        int nowStep = this.workQueue.Dequeue();
                        // Set before the step's task starts, so the status animation switches to
                        // this step's label straight away.
                        this.nowStep = nowStep;
                        Console.WriteLine("action : " + nowStep);
                        // The step codes run in this order: 101, 201, 301, 302, 303, 666. The
                        // method that handles each code enqueues the next code on success.
                        if (nowStep == 101)
                        {
                            Task.Run(() =>
                            {
                                string localZipPath = Path.Combine(LannevikConfig.INSTALL_DIR, "deepseeksrc.zip");
                                // The remote file name and the local file name are the same. Step
                                // 201 rebuilds the same local path, so the two must change
                                // together.
                                this.loadUrlFileAndUpdateProgress(SOFT_HOST + "deepseeksrc.zip", localZipPath, nowStep);
                            });
                        }
                        else if (nowStep == 201)
                        {
                            Task.Run(() =>
                            {
                                string localZipPath = Path.Combine(LannevikConfig.INSTALL_DIR, "deepseeksrc.zip");
                                // 解压
                                this.unZipDpSource(localZipPath);
                            });
                        }
                        else if (nowStep == 301)
                        {
                            Task.Run(() =>
                            {
                                //客户端安装.
                                this.doInstallChatBox();
                            });
                        }
                        else if (nowStep == 302)
                        {
                            Task.Run(() =>
                            {
                                //大模型平台安装.
                                this.doInstallOllama();
                            });
                        }
                        else if (nowStep == 303)
                        {
                            Task.Run(() =>
                            {
                                //大数据资源包导入
                                this.doPullDpSource();
                            });
                        }
                        else if (nowStep == 666)
                        {
                            Task.Run(() =>
                            {
                                //安装完成
                                this.finishWork();
                            });
                        }
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }
                }
            });

            //启动核心工作
            this.workQueue.Enqueue(101);



            Task.Run(() =>
            {
                //工作状态讯息显示更新.
                int count = 0;
                while (true)
                {
                    // Even values of tmp show one trailing mark and odd values show two. For
                    // example, 4 gives one mark and 5 gives two, so the label blinks every 100 ms.
                    int tmp = ++count;
                    this.Dispatcher.Invoke(delegate
                    {
                        // Only steps 201, 301 and 302 animate. During any other step the label
                        // keeps whatever the step method last wrote.
                        if (this.nowStep == 201)
                        {
                            if (tmp % 2 == 0)
                            {
                                DpWork.instance.txtLoadName.Content = "安装 deepSeek 模型资源。";
                            }
                            else
                            {
                                DpWork.instance.txtLoadName.Content = "安装 deepSeek 模型资源。。";
                            }
                        }
                        else if (this.nowStep == 302)
                        {
                            if (tmp % 2 == 0)
                            {
                                DpWork.instance.txtLoadName.Content = "安装 deepSeek 平台资源。";
                            }
                            else
                            {
                                DpWork.instance.txtLoadName.Content = "安装 deepSeek 平台资源。。";
                            }
                        }
                        else if (this.nowStep == 301)
                        {
                            if (tmp % 2 == 0)
                            {
                                DpWork.instance.txtLoadName.Content = "安装 deepSeek 工作资源。";
                            }
                            else
                            {
                                DpWork.instance.txtLoadName.Content = "安装 deepSeek 工作资源。。";
                            }
                        }
                    });
                    // The loop ends only when finishWork sets isFinish. It is checked after each
                    // label update.
                    if (this.isFinish)
                    {
                        break;
                    }
                    Thread.Sleep(100);
                }
            });


        }


        /// <summary>
        /// Starts an asynchronous download and returns at once; progress and completion arrive
        /// later through WebClient events. When the download succeeds and step is 101, it queues
        /// extraction (201). If the download is cancelled or fails, it calls failWork and queues
        /// nothing, which halts the chain.
        /// </summary>
        void loadUrlFileAndUpdateProgress(string url, string localZipPath, int step)
        {
            if (step == 1)
            {
                this.Dispatcher.Invoke(delegate
                {
                });
            }
            //远程url文件下载进度显示.
            using (var client = new WebClient())
            {
                client.DownloadProgressChanged += (sender, e) =>
                {
                    double bytesIn = e.BytesReceived;
                    double totalBytes = e.TotalBytesToReceive;
                    // Worked example: 52,428,800 of 104,857,600 bytes gives 50 percent and the
                    // text "50.0M / 100.0M   50.00%". The divisor 1048576 is the number of bytes
                    // in one MiB.
                    double percentage = bytesIn / totalBytes * 100;

                    double totMbytes = totalBytes / 1048576.0;
                    double downMbytes = bytesIn / 1048576.0;

                    this.Dispatcher.Invoke(delegate
                    {
                        DpWork.instance.myProgressBar.Value = percentage;
                        DpWork.instance.txtPa.Content = downMbytes.ToString("0.0") + "M / " + totMbytes.ToString("0.0") + "M   " + percentage.ToString("0.00") + "%";
                        if (step == 101)
                        {
                            DpWork.instance.txtLoadName.Content = "正在下载 deepSeek 资源包 ";
                        }

                        // Below 30 percent the current image stays. From 30 up to 60 percent, code
                        // 1 shows img01. At 60 percent and above, code 111 shows img01b.
                        if (percentage >= 30 && percentage < 60)
                        {
                            this.showImgView(1);
                        }
                        else if (percentage >= 60)
                        {
                            this.showImgView(111);
                        }
                    });
                };
                client.DownloadFileCompleted += (sender, e) =>
                {
                    // Checked first so that a failed or cancelled download never enqueues step
                    // 201.
                    if (e.Cancelled || e.Error != null)
                    {
                        this.failWork(e.Cancelled ? "下载已取消" : e.Error.Message);
                        return;
                    }
                    this.Dispatcher.Invoke(delegate
                    {
                        //完成.
                        DpWork.instance.myProgressBar.Value = 100;
                        if (step == 101)
                        {
                            //启动解压
                            DpWork.instance.workQueue.Enqueue(201);
                        }
                    });
                };
                client.DownloadFileAsync(new Uri(url), localZipPath);
            }
        }

        /// <summary>
        /// Extracts every entry of the archive under INSTALL_DIR, rebuilds its folder structure,
        /// then queues 301. Any exception goes to failWork, and nothing further is queued.
        /// </summary>
        void unZipDpSource(string zipFile)
        {
            try
            {
                this.Dispatcher.Invoke(delegate
                {
                    showImgView(111);
                    DpWork.instance.myProgressBar.Value = 20;
                    DpWork.instance.txtLoadName.Content = "安装 deepSeek 模型资源";
                    DpWork.instance.txtPa.Content = "1/5 安装中...";
                });

                using (ZipInputStream s = new ZipInputStream(File.OpenRead(zipFile)))
                {
                    ZipEntry theEntry;
                    int fileNum = 0;
                    // GetNextEntry returns null after the last entry, which ends the loop. A
                    // directory entry only makes sure its folder exists.
                    while ((theEntry = s.GetNextEntry()) != null)
                    {
                        fileNum += 1;
                        string targetPath = Path.Combine(LannevikConfig.INSTALL_DIR, theEntry.Name);
                        // An entry whose full path resolves outside INSTALL_DIR, such as
                        // "..\x.txt", is logged and skipped instead of being written.
                        if (!isInsideDir(LannevikConfig.INSTALL_DIR, targetPath))
                        {
                            Console.WriteLine("skip entry : " + theEntry.Name);
                            continue;
                        }
                        // DirectoryName gives the parent folder. For the directory entry "a/b/"
                        // the folder a\b is created, and for "a/c.txt" the folder a is created.
                        FileInfo t = new FileInfo(targetPath);
                        string fileSaveDir = t.DirectoryName;

                        if (!Directory.Exists(fileSaveDir))
                        {
                            Directory.CreateDirectory(fileSaveDir);
                        }
                        if (!theEntry.IsDirectory)
                        {
                            byte[] data = new byte[4096];
                            using (FileStream streamWriter = File.Create(targetPath))
                            {
                                int size;
                                // Copies the entry in 4096-byte chunks until Read returns 0. The
                                // last pass writes zero bytes, which leaves the file unchanged.
                                do
                                {
                                    size = s.Read(data, 0, data.Length);
                                    streamWriter.Write(data, 0, size);
                                } while (size > 0);
                            }
                        }
                    }
                    s.Close();
                    Console.WriteLine("ZIP file extracted.");
                }
                // Reached only after every entry has been written. An exception jumps to the catch
                // and skips this line.
                this.workQueue.Enqueue(301);

            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
                this.failWork(err.Message);
            }
        }

        /// <summary>
        /// Turns both paths into absolute paths and checks, without regard to case, whether the
        /// full path starts with the base folder. A null or empty base means the current directory.
        /// </summary>
        private static bool isInsideDir(string baseDir, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            // The trailing separator stops a sibling folder with a longer name from matching.
            // Without it, base C:\inst would accept C:\inst2\f. Because of it, the base folder
            // itself returns false.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Stage 2 of 5. It copies the bundled config.json into the user's roaming application data
        /// folder, then writes a desktop shortcut to the extracted client executable. Each part has
        /// its own try, so a failed copy or shortcut is only logged and step 302 is still queued.
        /// </summary>
        void doInstallChatBox()
        {
            try
            {
                this.Dispatcher.Invoke(delegate
                {
                    DpWork.instance.myProgressBar.Value = 40;
                    DpWork.instance.txtLoadName.Content = "安装 deepSeek 工作资源";
                    DpWork.instance.txtPa.Content = "2/5 安装中...";
                });

                // 拷贝配置文件.
                try
                {
                    string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    string udir = Path.Combine(appDataPath, "xyz.chatboxapp.app");
                    string uconfigFile = Path.Combine(appDataPath, @"xyz.chatboxapp.app\config.json");

                    // The folder is created first because File.Copy does not create missing
                    // directories.
                    if (!Directory.Exists(udir))
                    {
                        Directory.CreateDirectory(udir);
                    }

                    string configFile = Path.Combine(LannevikConfig.INSTALL_DIR, @"deepseeksrc\Chatbox\config.json");
                    // If the bundled config is missing, the copy is skipped. If a user config
                    // already exists, the copy overwrites it.
                    if (File.Exists(configFile))
                    {
                        //同步到用户配置文件.
                        File.Copy(configFile, uconfigFile, true);
                    }
                    Console.WriteLine("配置文件同步成功。");
                }
                catch (Exception err)
                {
                    Console.WriteLine("配置文件同步失败。" + err.Message);
                }



                // 增加桌面快捷方式
                try
                {
                    string shortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Chatbox.lnk");
                    WshShell shell = new WshShell();
                    IWshShortcut shortCut = (IWshShortcut)shell.CreateShortcut(shortcutPath);
                    shortCut.TargetPath = Path.Combine(LannevikConfig.INSTALL_DIR, @"deepseeksrc\Chatbox\Chatbox.exe");
                    shortCut.Description = "Chatbox 快捷方式";
                    shortCut.IconLocation = Path.Combine(LannevikConfig.INSTALL_DIR, @"deepseeksrc\Chatbox\resources\assets\icon.ico");
                    shortCut.Save();
                    this.Close();
                }
                catch (Exception err)
                {
                    Console.WriteLine(err.Message);
                }

                Console.WriteLine("chat box ok.");
                // Reached whether or not the copy and the shortcut succeeded.
                this.workQueue.Enqueue(302);
            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
            }
        }


        /// <summary>
        /// Stage 3 of 5. It launches the bundled setup program from the extracted folder with a
        /// silent flag and a target folder under INSTALL_DIR, then returns without waiting. The
        /// process's Exited handler queues step 303. If the program fails to start, failWork is
        /// called.
        /// </summary>
        void doInstallOllama()
        {
            try
            {
                // 设置进度和提示.
                this.Dispatcher.Invoke(delegate
                {
                    DpWork.instance.myProgressBar.Value = 60;
                    DpWork.instance.txtLoadName.Content = "安装 deepSeek 平台资源";
                    DpWork.instance.txtPa.Content = "3/5 安装中...";
                    showImgView(2);
                });


                //执行 安装 ollama.
                string installDir = Path.Combine(LannevikConfig.INSTALL_DIR, "Ollama");
                // The arguments are "/SILENT  /DIR=" followed by installDir. For example, if
                // INSTALL_DIR is C:\inst, the target is that folder plus the platform subfolder.
                Process process = Process.Start(new ProcessStartInfo
                {
                    FileName = "OllamaSetup.exe",
                    Arguments = "/SILENT  /DIR=" + installDir,
                    WorkingDirectory = LannevikConfig.INSTALL_DIR + @"\deepseeksrc"
                });
                if (process != null)
                {
                    Console.WriteLine("Chatbox start ok");
                }

                // 设置 Process 对象的 EnableRaisingEvents 属性为 true
                process.EnableRaisingEvents = true;
                // 添加事件处理程序
                process.Exited += (sender, e) =>
                {
                    Console.WriteLine("ollama exit");
                    // Runs on a thread-pool thread when the setup exits. The exit code is not
                    // checked, so any exit leads to step 303.
                    this.workQueue.Enqueue(303);
                };


            }
            catch (Exception err)
            {
                Console.WriteLine("Chatbox start err : " + err.Message);
                this.failWork(err.Message);
            }
        }


        /// <summary>
        /// Stage 4 of 5. It opens a visible console in the platform folder that runs the command
        /// held in LannevikConfig.DP_CHOSE. Step 666 is queued when that console process exits. If
        /// it fails to start, the error is only logged and nothing is queued.
        /// </summary>
        void doPullDpSource()
        {

            try
            {
                //设置进度和提示.
                this.Dispatcher.Invoke(delegate
                {
                    DpWork.instance.myProgressBar.Value = 80;
                    DpWork.instance.txtLoadName.Content = "下载 deepSeek 知识库";
                    DpWork.instance.txtPa.Content = "4/5 安装中...";
                    showImgView(3);
                });


                // 设置 ollama 发布工作目录
                string installDir = Path.Combine(LannevikConfig.INSTALL_DIR, "Ollama");

                // 运行大模型.
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Arguments = "/K " + LannevikConfig.DP_CHOSE,
                    RedirectStandardInput = false,
                    RedirectStandardOutput = false,
                    CreateNoWindow = false,
                    UseShellExecute = false,
                    WorkingDirectory = installDir
                };


                // /K keeps cmd.exe running after the command finishes. So Exited, and with it step
                // 666, fires only when the console window is closed or its shell ends.
                Process process = new Process();
                process.StartInfo = startInfo;
                process.Start();

                // 设置 Process 对象的 EnableRaisingEvents 属性为 true
                process.EnableRaisingEvents = true;
                // 添加事件处理程序
                process.Exited += (sender, e) =>
                {
                    Console.WriteLine("ollama exit");
                    this.workQueue.Enqueue(666);
                };

            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
            }
        }

        /// <summary>
        /// Final stage. It sets isFinish first, which ends the status loop and lets the window
        /// close into the completion dialog. It then records INIT as "2" in the config and shows
        /// the finished UI. Finally it launches the client on a separate task and deletes the
        /// downloaded archive.
        /// </summary>
        void finishWork()
        {

            this.isFinish = true;
            InITools.WriteConf("INIT", "2");//写入工作完成.

            this.Dispatcher.Invoke(delegate
            {
                DpWork.instance.myProgressBar.Value = 100;
                DpWork.instance.txtPa.Content = "5/5 安装完成";
                DpWork.instance.txtLoadName.Content = "            完成安装";
                this.showImgView(4);
            });

            Task.Run(() =>
            {
                this.runChatBox();
            });

            // 删除工作目录
            try
            {
                // Only the archive is removed. The extracted folder stays, because the shortcut
                // and the client launch point into it.
                string zipFile = Path.Combine(LannevikConfig.INSTALL_DIR, "deepseeksrc.zip");
                if (File.Exists(zipFile))
                {
                    File.Delete(zipFile);
                }
            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
            }
        }

        /// <summary>
        /// 安装失败: 停止安装, 显示错误, 窗口可以关闭.
        /// </summary>
        void failWork(string message)
        {
            // isFail lets the window close without the completion dialog. Resetting nowStep to 0
            // stops the status loop from overwriting the failure label.
            this.isFail = true;
            this.nowStep = 0;
            this.Dispatcher.Invoke(delegate
            {
                DpWork.instance.txtLoadName.Content = "安装失败";
                MessageBox.Show("安装失败：" + message);
            });
        }

        void runChatBox()
        {
            try
            {
                string installDir = Path.Combine(LannevikConfig.INSTALL_DIR, "deepseeksrc\\Chatbox");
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


        //--->界面工作 ------------------------

        void showImgView(int step)
        {
            // Hides all six images, then shows at most one: 1 shows img01, 11 shows img01a, 111
            // shows img01b, 2 shows img02, 3 shows img03 and 4 shows img04. Any other code leaves
            // them all hidden. It touches controls, so it must run on the UI thread.
            img01.Visibility = Visibility.Collapsed;
            img02.Visibility = Visibility.Collapsed;
            img03.Visibility = Visibility.Collapsed;
            img04.Visibility = Visibility.Collapsed;
            img01a.Visibility = Visibility.Collapsed;
            img01b.Visibility = Visibility.Collapsed;

            //模型下载进度
            if (step == 1)
            {
                img01.Visibility = Visibility.Visible;
            }
            //平台资源下载进度
            else if (step == 11)
            {
                img01a.Visibility = Visibility.Visible;
            }
            //解压进度
            else if (step == 111)
            {
                img01b.Visibility = Visibility.Visible;
            }
            //安装客户端
            else if (step == 2)
            {
                img02.Visibility = Visibility.Visible;
            }
            //安装平台
            else if (step == 3)
            {
                img03.Visibility = Visibility.Visible;
            }
            //安装完成
            else if (step == 4)
            {
                img04.Visibility = Visibility.Visible;
            }
        }
        //---- 界面工作 <--------------


        /// <summary>
        /// 关闭所有窗口和线程工作.
        /// </summary>
        public void doCloseAll()
        {
            // Moves Close onto the UI thread, so callers on any thread can use it. The Closing
            // handler still applies, so the close is cancelled while an install is running.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.Close();
            }));
        }

        /// <summary>
        /// Base URL for the download. The archive name is appended directly, so the URL must end
        /// with a slash.
        /// </summary>
        public static string SOFT_HOST = "https://downloads.example/";

        /// <summary>
        /// Set only by finishWork. Together with isFail, it decides what happens when the window is
        /// closed.
        /// </summary>
        public bool isFinish = false;
        public bool isFail = false;
        /// <summary>
        /// The step currently running. The worker loop writes it and the status loop reads it. It
        /// is 0 before the first step and after a failure.
        /// </summary>
        public int nowStep = 0;//当前步骤.
        /// <summary>
        /// Pending step codes. The constructor and the step methods write them, on various threads,
        /// and the worker loop reads them.
        /// </summary>
        public Queue<int> workQueue = new Queue<int>();

    }
}

/*
 * Kills every running process named Wallpaper, deletes the TorlaVex and WMWallpapers folders under
 * the roaming application data directory, and then offers to launch Wallpaper.exe. When the window
 * loads, Repair runs once, and a timed loop retries it while IsRepairSuccess is still false. The
 * result text and the launch button only appear after that loop finishes. Repair swallows every
 * exception, so a failed attempt simply leaves the flag unchanged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace OneClickRepair
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 记录修复是否成功
        /// </summary>
        public bool IsRepairSuccess { get; set; } = false;
        public MainWindow() { InitializeComponent(); }

        private void OpenApp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Wallpaper.exe is looked up in this program's own base directory, and the window
                // closes whether or not it starts.
                string appPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Wallpaper.exe");
                Process process = new Process();
                process.StartInfo.FileName = appPath;
                process.Start();

                Close();
            }
            catch (Exception)
            {
                Close();
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 修复
        /// </summary>
        public void Repair()
        {
            try
            {
                //先关闭进程，再删文件
                Process[] processes = Process.GetProcessesByName("Wallpaper");
                if (processes.Count() > 0)
                {

                    foreach (Process process in processes)
                    {
                        // Waiting for each process to exit before deleting means its files should
                        // no longer be held open when the folders are removed.
                        process.Kill();
                        process.WaitForExit();
                    }
                }

                string torlaVexPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorlaVex");
                string wmPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WMWallpapers");

                if (Directory.Exists(torlaVexPath))
                    Directory.Delete(torlaVexPath, true);
                if (Directory.Exists(wmPath))
                    Directory.Delete(wmPath, true);

                // Success is judged by checking again afterwards, so folders that were already
                // missing also count as a successful repair.
                if (!Directory.Exists(torlaVexPath) && !Directory.Exists(wmPath))
                {
                    IsRepairSuccess = true;
                }
            }
            catch (Exception)
            {

            }
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            OpenApp.Visibility = Visibility.Hidden;
            progressBar.Visibility = Visibility.Visible;


            repairTxt.Text = "正在修复...";

            // The first attempt runs on the UI thread before the first await, so the window cannot
            // update until it returns.
            Repair();

            int i = 0;
            // The loop body runs 101 times, about ten seconds, and retries Repair when i reaches
            // 20, 40, 60, 80 and 100 if the flag is still false.
            while (i <= 100)
            {
                await Task.Delay(100);
                i++;

                if (i >= 20)
                {
                    if (i % 20 == 0)
                    {
                        if (!IsRepairSuccess)
                        {
                            Repair();
                        }
                    }
                }

                progressBar.Value = i;
            }


            progressBar.Visibility = Visibility.Hidden;
            OpenApp.Visibility = Visibility.Visible;
            repairTxt.Text = IsRepairSuccess ? "修复成功" : "修复失败";
        }
    }
}

/*
 * Runs the uninstaller's single window. It first offers restarting the main program, launching the
 * updater or continuing to the uninstall page. The uninstall page asks for at least one reason,
 * then runs the removal steps on a background task while the progress bar fills from posted
 * dispatcher callbacks. When the window closes after a successful run, a hidden cmd process
 * removes the program folder. CheckUpdate runs once on load; its answer decides whether the update
 * option is shown and where the selection marker sits.
 */
namespace EvriVio.Uninstall
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.IO;
    using System.Resources;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using Newtonsoft.Json;
    using Utils;
    using Service;
    using System.Runtime.InteropServices;
    using System.Windows.Threading;
    using EvriVio.Setup;

    public partial class MainWindow : Window
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        private const int WM_SYSCOMMAND = 0x0112;
        private const int WM_COPYDATA = 0x004A;
        /// <summary>
        /// Starts unsignaled. UnInstallBegin sets it just before starting the task, so the task's
        /// WaitOne returns at once. CloseButton_Click resets it.
        /// </summary>
        private ManualResetEvent resetEvent = new ManualResetEvent(false);
        /// <summary>
        /// Used only once: the uninstall task is created with its token. UnInstallOver and
        /// CloseButton_Click both cancel it.
        /// </summary>
        private CancellationTokenSource tokenSource = new CancellationTokenSource();
        /// <summary>
        /// Set when the uninstall task starts and cleared in the completion callback;
        /// CloseButton_Click reads it to decide whether to cancel first.
        /// </summary>
        private bool _isUnInstalling = false;
        /// <summary>
        /// Set only by UnInstallOver's dispatcher callback. Window_Closed then launches the
        /// self-delete command.
        /// </summary>
        private bool _isUnInstallSuccessful = false;
        /// <summary>
        /// Holds 0, 1 or 2 for the exit, update and uninstall options. UnInstallIndexButton_Click
        /// branches on it.
        /// </summary>
        private int _currentSelectedIndexBtn = 0;

        /// <summary>
        /// Filled once in Window_Loaded. UnInstallBegin reads IsChecked from these objects, and the
        /// checkboxes in both lists write to them.
        /// </summary>
        public ObservableCollection<UnInstallReason> ReasonList { get; } = new ObservableCollection<UnInstallReason>();

        /// <summary>
        /// Lets a busy loop on the UI thread keep the dispatcher running, so queued input and
        /// rendering still happen.
        /// </summary>
        public static class DispatcherHelper
        {
            [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
            public static void DoEvents()
            {
                // The frame runs until ExitFrames clears Continue. Its callback is queued at
                // Background priority, so all higher-priority work already queued is processed
                // first.
                DispatcherFrame frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrames), frame);
                // PushFrame blocks here in a nested loop; any InvalidOperationException it throws
                // is ignored and DoEvents just returns.
                try { Dispatcher.PushFrame(frame); }
                catch (InvalidOperationException) { }
            }

            /// <summary>
            /// Ends the nested loop started by DoEvents by clearing the frame's Continue flag.
            /// </summary>
            private static object ExitFrames(object frame)
            {
                ((DispatcherFrame)frame).Continue = false;
                return null;
            }
        }

        /// <summary>
        /// One checkbox row: the display text plus the checked state bound to it.
        /// </summary>
        public class UnInstallReason
        {
            public bool IsChecked { get; set; } = false;

            public string Reason { get; set; } = "";
        }

        public MainWindow()
        {
            this.InitializeComponent();
        }


        /// <summary>
        /// CheckUpdate runs synchronously here before the reason rows exist, so the update lookup
        /// delays the rest of loading.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            App.ActiveWindow = this;

            CheckUpdate();

            // Several texts carry trailing spaces, one of them a full-width space. UnInstallBegin
            // trims them before logging.
            this.ReasonList.Add(new UnInstallReason { Reason = "软件无法启动                   " });
            this.ReasonList.Add(new UnInstallReason { Reason = "出现报错提示                    " });
            this.ReasonList.Add(new UnInstallReason { Reason = "换字体验不好" });
            this.ReasonList.Add(new UnInstallReason { Reason = "影响电脑速度                   " });
            this.ReasonList.Add(new UnInstallReason { Reason = "不知道怎么使用             　" });
            this.ReasonList.Add(new UnInstallReason { Reason = "重新安装    " });
            // Both lists show the same UnInstallReason objects, with three in the left column and the
            // rest in the right. Checking a box in either list writes back into ReasonList.
            list.ItemsSource = this.ReasonList.Take(3);
            list2.ItemsSource = this.ReasonList.Skip(3);
        }

        private void ReasonList_Checked(object sender, RoutedEventArgs e)
        {
            var isCheck = false;
            foreach (var item in ReasonList)
            {
                if (item.IsChecked)
                {
                    isCheck = true;
                    break;
                }
            }
        }

        /// <summary>
        /// There is no try/catch here, so an exception from any Register call leaves
        /// SoftwareUnInstalling before DeleteAllData and UnInstallOver run.
        /// </summary>
        private void UnRegister()
        {
            Register.DeleteBootupFromRegister();
            Register.DeleteWebKeyFromRegister();
            Register.DeleteInstallFromRegister();
        }

        /// <summary>
        /// Failures from the two shortcut deletions are logged as warnings and do not stop the
        /// uninstall sequence.
        /// </summary>
        private void DeleteShortcut()
        {
            try
            {
                // DeleteSettingsTemp swallows its own errors, so the shortcut deletions below are
                // always attempted.
                DeleteSettingsTemp();
                ShortcutLnk.DeleteShortcutOnStartMenu("字加");
                ShortcutLnk.DeleteShortcutOnDesktop("字加");
            }
            catch (Exception ex1)
            {
                LoggerHelper.WriteError(ex1.ToString(),"快捷方式删除错误","卸载程序",ErrorLevel.Warn);
            }
        }

        /// <summary>
        /// This only removes subfolders whose names contain "EvriVio.Client". Files directly in
        /// the folder are kept, and all errors are swallowed.
        /// </summary>
        private void DeleteSettingsTemp()
        {
            try
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (string.IsNullOrEmpty(path)) return;
                string ApplicationPath = System.IO.Path.Combine(path, "北京北大方正电子有限公司");
                if (System.IO.Directory.Exists(ApplicationPath))
                {
                    string[] names = System.IO.Directory.GetFileSystemEntries(ApplicationPath);
                    foreach (string name in names)
                    {
                        if (System.IO.Directory.Exists(name))
                        {
                            if (name.Contains("EvriVio.Client"))
                            {
                                    System.IO.Directory.Delete(name, true);
                            }
                        }
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Deletes the folder the uninstaller itself runs from. Files that cannot be removed now
        /// are covered by the cmd started from DeleteItselfByCMD after the process exits.
        /// </summary>
        private void DeleteAllFiles()
        {
            try
            {
                FounderFile.DeleteDir(AppDomain.CurrentDomain.BaseDirectory);
            }
            catch (Exception ex1)
            {
                LoggerHelper.WriteError(ex1.ToString(), "删除文件错误", "卸载程序", ErrorLevel.Error);
            }
        }
        /// <summary>
        /// Removes two data folders under the roaming application data folder. Each deletion is
        /// logged and swallowed on failure.
        /// </summary>
        private void DeleteAllData()
        {
            // If the application data folder does not exist, BasePath stays empty, so both folder
            // names resolve against the current directory.
            string BasePath = "";
            if (System.IO.Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)))
                BasePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // CreateDirectory returns the existing folder or creates an empty one, so dirInfo
            // always points at a real folder before DeleteDir.
            DirectoryInfo dirInfo = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(BasePath,"LanvaVex"));
            Console.WriteLine("删除LanvaVex 文件："+ dirInfo.FullName);
            try
            {
                FounderFile.DeleteDir(dirInfo.FullName);
            }
            catch (Exception ex1)
            {
                LoggerHelper.WriteError(ex1.ToString(), "删除文件错误", "卸载程序", ErrorLevel.Error);
            }
            // A second attempt is made only when the first DeleteDir left the folder in place.
            if(System.IO.Directory.Exists(dirInfo.FullName))
            {
                Console.WriteLine("LanvaVex 文件仍存在，尝试卸载字体后再删除");
                try
                {
                    // The console message describes this branch as unloading fonts before
                    // deleting. The two 1.5 s waits give about 3 s between that call, the
                    // font-list refresh and the retry.
                    FounderFile.DirWithUnActiveTTF(dirInfo.FullName);
                    Thread.Sleep(1500);
                    FontReplacer.RefreshFontListOfAllWindows();
                    Thread.Sleep(1500);
                    FounderFile.DeleteDir(dirInfo.FullName);
                }
                catch (Exception ex1)
                {
                    LoggerHelper.WriteError(ex1.ToString(), "删除文件错误", "卸载程序", ErrorLevel.Error);
                }
            }
            else
            {
                Console.WriteLine("LanvaVex 文件已被删除");
            }
            // The second folder gets one deletion attempt, with no font-based retry.
            dirInfo = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(BasePath, "字加"));       
            try
            {
                FounderFile.DeleteDir(dirInfo.FullName);
            }
            catch (Exception ex1)
            {
                LoggerHelper.WriteError(ex1.ToString(), "删除文件错误", "卸载程序", ErrorLevel.Error);
            }

        }

        /// <summary>
        /// Marks the run finished. The UI changes go through the dispatcher because this is called
        /// from the uninstall task's thread.
        /// </summary>
        private void UnInstallOver()
        {
            WaitCallback callback = new WaitCallback((object state) =>
            {
                // The pool thread gets a dispatcher context just so Post can queue the lambda onto
                // the UI thread.
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post((pars) =>
                {
                    _isUnInstallSuccessful = true;
                    _isUnInstalling = false;
                    uninstallText.Text = "卸载完成";
                    uninstallCompleteBt.Visibility = Visibility.Visible;
                    Task.Factory.StartNew(() =>
                    {
                        Proxy.InstallLog(9);
                    });

                }, null);
            });

            // Queuing returns immediately, so the completion state may be applied after
            // ProgressGoTo(100) has also been queued.
            ThreadPool.UnsafeQueueUserWorkItem(callback, null);

            // By now the task body is already running, so cancelling has no effect on it.
            tokenSource.Cancel();
        }

        /// <summary>
        /// Runs on the uninstall task thread. Four steps each add 20, taking the bar from 0 to 80,
        /// and ProgressGoTo(100) then fills it. The 500 ms sleeps only space out the visible
        /// progress.
        /// </summary>
        private void SoftwareUnInstalling()
        {
            DeleteAllFiles();
            ProgressGoForward(20);
            Thread.Sleep(500);

            DeleteShortcut();
            ProgressGoForward(20);
            Thread.Sleep(500);

            UnRegister();
            ProgressGoForward(20);
            Thread.Sleep(500);

            DeleteAllData();
            ProgressGoForward(20);
            Thread.Sleep(500);
            UnInstallOver();
            ProgressGoTo(100);
        }

        /// <summary>
        /// Sets an absolute bar value using the same pool-thread-to-dispatcher route as
        /// ProgressGoForward. Only errors while queuing are caught here.
        /// </summary>
        private void ProgressGoTo(int value)
        {
            try
            {
                WaitCallback callback = new WaitCallback((object state) =>
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post((pars) =>
                    {
                        progressBar.Value = value;
                    }, null);
                });
                ThreadPool.UnsafeQueueUserWorkItem(callback, null);
            }
            catch(Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "卸载程序UI错误", "卸载程序", ErrorLevel.Warn);
            }
        }

        /// <summary>
        /// Handler for starting the uninstall. It does nothing destructive unless at least one
        /// reason is checked.
        /// </summary>
        private void UnInstallBegin(object sender, RoutedEventArgs e)
        {

            var isCheck = false;

            foreach (var item in ReasonList)
            {
                if (item.IsChecked)
                {
                    isCheck = true;
                    break;
                }
            }
            if (!isCheck)
            {
                toast.Visibility = Visibility.Visible;
                // Delay pumps the dispatcher for 1500 ms, so the toast is drawn and the window
                // stays responsive before it is hidden again.
                Delay(1500);
                toast.Visibility = Visibility.Hidden;
            }
            else
            {
                // Switches from the reason page to the progress page.
                StepCheck(2);
                _isUnInstalling = true;
                var token = tokenSource.Token;
                // The token is checked only once, before waiting. After SoftwareUnInstalling
                // begins, cancelling does not stop it.
                var uninstallTask = new Task(() =>
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    resetEvent.WaitOne();
                    SoftwareUnInstalling();
                }, token);
                // Setting the event before Start means WaitOne does not block in the normal path.
                resetEvent.Set();
                uninstallTask.Start();


                // Example: with the first and third reasons checked, reasons becomes ",A,B", and
                // Trim(',') later turns it into "A,B".
                var reasons = "";
                foreach (var reason in ReasonList)
                {
                    if (reason.IsChecked)
                    {
                        reasons += "," + reason.Reason.Trim();
                    }
                }

                // The text box is read on the UI thread before the background task starts; the
                // task only uses the captured strings.
                var proposal = otherReasonTxt.Text;
                Task.Factory.StartNew(() =>
                {
                    Proxy.InstallLog(8, reasons.Trim(','), proposal);
                });
            }
        }

        /// <summary>
        /// 用默认浏览器打开网址
        /// </summary>
        public static void OpenBrowser(string url)
        {
            // Passes the URL straight to Process.Start with default start options.
            System.Diagnostics.Process.Start(url);
        }

        private void HideToastDelayed()
        {
            toast.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Static, and only reached from Window_Closed after a successful uninstall.
        /// </summary>
        private static void DeleteItselfByCMD()
        {
            var command = "cmd.exe";
            // The ping output is discarded, so it only delays the rmdir for a few seconds while
            // this process exits and releases its files. Then the whole base folder is removed
            // silently.
            var parameter = $"/C ping 1.1.1.1 -n 4 -w 1000 > Nul & rmdir /s /q \"{AppDomain.CurrentDomain.BaseDirectory}\"";
            var startInfo = new System.Diagnostics.ProcessStartInfo(command, parameter);
            startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;
            // The child cmd starts in the current directory, so it is moved off the folder that
            // rmdir will remove.
            Directory.SetCurrentDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            System.Diagnostics.Process.Start(startInfo);
            // Ends the Windows Forms message loop as well; the window itself is already closed at
            // this point.
            System.Windows.Forms.Application.Exit();

        }

        /// <summary>
        /// Convenience overload that advances the bar by 10.
        /// </summary>
        private void ProgressGoForward()
        {
            ProgressGoForward(10);
        }

        /// <summary>
        /// This adds to the current bar value, unlike ProgressGoTo, which sets an absolute
        /// value. Controls may only be changed on the UI thread, so the update is posted to the
        /// application dispatcher from a pool thread.
        /// </summary>
        private void ProgressGoForward(int value)
        {
            try
            {
                WaitCallback callback = new WaitCallback((object state) =>
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post((pars) =>
                    {
                        // Adding rather than assigning means calls of 20 accumulate in the order
                        // the dispatcher runs them.
                        progressBar.Value += value;
                    }, null);
                });
                ThreadPool.UnsafeQueueUserWorkItem(callback, null);
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "卸载程序UI错误", "卸载程序", ErrorLevel.Warn);
            }
        }

        /// <summary>
        /// Step 1 shows the reason page and step 2 the progress page. Any other value changes
        /// nothing.
        /// </summary>
        private void StepCheck(int step)
        {
            switch (step)
            {
                case 1:
                    setGd.Visibility = Visibility.Visible;
                    uninstallGd.Visibility = Visibility.Hidden;
                    break;
                case 2:
                    setGd.Visibility = Visibility.Hidden;
                    uninstallGd.Visibility = Visibility.Visible;
                    break;
            }
        }

        private void Window_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // The message is sent only while the left button is held over the window.
                SendMessage(new WindowInteropHelper(this).Handle, WM_SYSCOMMAND, (IntPtr)0xF012, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Reached from the window's close button on any page.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isUnInstalling)
            {
                // During an uninstall, resetting the event and cancelling only stop a task whose
                // body has not started yet. The window closes either way.
                resetEvent.Reset();
                tokenSource.Cancel();
                WindowClose();
            }
            else
            {
                WindowClose();
            }
        }

        private void UnInstallOverButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowClose();
        }

        /// <summary>
        /// Runs the action for whichever option OnIndexBtnSelected stored. Options 0 and 1 log
        /// event 12 with 1 or 2, then start another program and shut down. Option 2 only reveals
        /// the reason page.
        /// </summary>
        private void UnInstallIndexButton_Click(object sender, RoutedEventArgs e)
        {
            switch (this._currentSelectedIndexBtn)
            {
                case 0:
                    Proxy.InstallLog(12, 1);
                    this.StartMain();
                    break;
                case 1:
                    Proxy.InstallLog(12, 2);
                    this.StartUpdate();
                    break;
                case 2:
                    setGd.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Shows the service panel and logs event 12 with code 3, the third code besides the two in
        /// UnInstallIndexButton_Click.
        /// </summary>
        private void ServiceButton_Click(object sender, RoutedEventArgs e)
        {
            serviceGd.Visibility = Visibility.Visible;
            Proxy.InstallLog(12, 3);
        }

        private void IndexExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.OnIndexBtnSelected(0);
        }
        private void IndexUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            this.OnIndexBtnSelected(1);
        }
        private void IndexUninstallButton_Click(object sender, RoutedEventArgs e)
        {
            this.OnIndexBtnSelected(2);
        }

        /// <summary>
        /// Highlights the chosen option with a white border and light background, resets the other
        /// two, and moves the marker, button text and icon to match.
        /// </summary>
        private void OnIndexBtnSelected(int btn)
        {
            this._currentSelectedIndexBtn = btn;
            borderExit.BorderBrush = new BrushConverter().ConvertFromString(btn == 0 ? "#FFFFFF" : "#EBEBEB") as SolidColorBrush;
            borderUpdate.BorderBrush = new BrushConverter().ConvertFromString(btn == 1 ? "#FFFFFF" : "#EBEBEB") as SolidColorBrush;
            borderUninstall.BorderBrush = new BrushConverter().ConvertFromString(btn == 2 ? "#FFFFFF" : "#EBEBEB") as SolidColorBrush;

            borderExit.Background = new BrushConverter().ConvertFromString(btn == 0 ? "#FFFBE3" : "#FFFFFF") as SolidColorBrush;
            borderUpdate.Background = new BrushConverter().ConvertFromString(btn == 1 ? "#FFFBE3" : "#FFFFFF") as SolidColorBrush;
            borderUninstall.Background = new BrushConverter().ConvertFromString(btn == 2 ? "#FFFBE3" : "#FFFFFF") as SolidColorBrush;

            switch (btn)
            {
                case 0:
                    this.indexBtn.Content = "重启试试";
                    // The marker's top offset depends on whether CheckUpdate left the update
                    // option visible. For option 0 it is 71 with it and 96 without.
                    indexAnchor.Margin = borderUpdate.Visibility == Visibility.Visible ? new Thickness(30, 71, 0, 0) : new Thickness(30, 96, 0, 0);
                    indexImg.Source = new BitmapImage(new Uri("Image/ExitIcon.png", UriKind.Relative));
                    break;
                case 1:
                    this.indexBtn.Content = "立即升级";
                    indexAnchor.Margin = new Thickness(30, 149, 0, 0);
                    indexImg.Source = new BitmapImage(new Uri("Image/UpdateIcon.png", UriKind.Relative));
                    break;
                case 2:
                    this.indexBtn.Content = "下一步";
                    // For option 2 the offset is 227 with the update option and 197 without,
                    // matching the compact layout set in CheckUpdate.
                    indexAnchor.Margin = borderUpdate.Visibility == Visibility.Visible ? new Thickness(30, 227, 0, 0) : new Thickness(30, 197, 0, 0);
                    indexImg.Source = new BitmapImage(new Uri("Image/UninstallIcon.png", UriKind.Relative));
                    break;
            }
        }

        /// <summary>
        /// Self-deletion runs only after a completed uninstall; closing at any earlier point leaves
        /// the files in place.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (_isUnInstallSuccessful)
            {
                DeleteItselfByCMD();
            }
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        private void WindowClose()
        {
            // Close raises Window_Closed first, which may start self-deletion, and then the Forms
            // message loop is ended too.
            this.Close();
            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// Tries four path forms in turn: base directory combined, base directory quoted, startup
        /// path combined and startup path quoted. Only the last failure is logged and shown to the
        /// user.
        /// </summary>
        private void StartMain()
        {
            // Sets the working directory to the program folder before launching, so the started
            // process inherits it.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            var exeName = "字加.exe";
            try
            {
                System.Diagnostics.Process.Start(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName));
            }
            catch
            {
                try
                {
                    System.Diagnostics.Process.Start("\"" + AppDomain.CurrentDomain.BaseDirectory + "\\" + exeName + "\"");
                }
                catch
                {
                    try
                    {
                        System.Diagnostics.Process.Start(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, exeName));
                    }
                    catch
                    {
                        try
                        {
                            System.Diagnostics.Process.Start("\"" + System.Windows.Forms.Application.StartupPath + "\\" + exeName + "\"");
                        }
                        catch (Exception ex1)
                        {
                            LoggerHelper.WriteError(ex1.ToString(), "重启主程序失败", "卸载程序", ErrorLevel.Error, "", $"FullPath={System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName)}" +
                                                                                            $"  StartPath={System.Windows.Forms.Application.StartupPath}," +
                                                                                            $"BaseDirectory={AppDomain.CurrentDomain.BaseDirectory}");
                            SelfMessageBox.Show("字加启动失败，请重试");
                        }
                    }
                }
            }
            // The uninstaller closes and shuts down whether or not the launch succeeded.
            this.Close();
            Application.Current.Shutdown();
        }
        /// <summary>
        /// Same four-attempt launch and shutdown as StartMain, but for the updater executable.
        /// </summary>
        private void StartUpdate()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            var exeName = "EvriVio.Update.exe";
            try
            {
                System.Diagnostics.Process.Start(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName));
            }
            catch
            {
                try
                {
                    System.Diagnostics.Process.Start("\"" + AppDomain.CurrentDomain.BaseDirectory + "\\" + exeName + "\"");
                }
                catch
                {
                    try
                    {
                        System.Diagnostics.Process.Start(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, exeName));
                    }
                    catch
                    {
                        try
                        {
                            System.Diagnostics.Process.Start("\"" + System.Windows.Forms.Application.StartupPath + "\\" +exeName + "\"");
                        }
                        catch (Exception ex1)
                        {
                            LoggerHelper.WriteError(ex1.ToString(), "打开升级程序失败", "卸载程序", ErrorLevel.Error, "", $"FullPath={System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName)}" +
                                                                                            $"  StartPath={System.Windows.Forms.Application.StartupPath}," +
                                                                                            $"BaseDirectory={AppDomain.CurrentDomain.BaseDirectory}");
                            SelfMessageBox.Show("字加升级程序启动失败，请重试");
                        }
                    }
                }
            }
            this.Close();
            Application.Current.Shutdown();
        }
        /// <summary>
        /// Busy-waits on the UI thread while pumping the dispatcher each pass. The difference is
        /// taken with Math.Abs.
        /// </summary>
        public static void Delay(int milliSecond)
        {
            int start = Environment.TickCount;
            while (Math.Abs(Environment.TickCount - start) < milliSecond)  //毫秒
            {
                DispatcherHelper.DoEvents();

            }
        }

        /// <summary>
        /// JSON shape returned by the update service. Only TimeStamp is read in this file.
        /// </summary>
        internal class UpdateInfo
        {
            [JsonProperty(PropertyName = "time")]
            public string TimeStamp {get; set;}

            [JsonProperty(PropertyName = "download_url")]
            public string HttpPrefix { get; set; }

            [JsonProperty(PropertyName = "upgrade_url")]
            public string UpgradeUrl { get; set; } = "";

            [JsonProperty(PropertyName = "content")]
            public string Content { get; set; }

            [JsonProperty(PropertyName = "version")]
            public string Version { get; set; }

            [JsonProperty(PropertyName = "switch_type")]
            public string SwitchType { get; set; } = "";
        }

        private void CheckUpdate()
        {
            try
            {
                // The version sent to the update service comes from a different config depending
                // on App.IsElectronVersion.
                string versionNO = App.IsElectronVersion?
                    AppPackageConfig.GetAppVersion():
                    AppConfig.GetValue("Version");

                // If the service returns no object, reading updateInfo.TimeStamp throws and the
                // catch below applies the same compact layout.
                UpdateInfo updateInfo = JsonConvert.DeserializeObject<UpdateInfo>(Proxy.GetUpdateData(versionNO));
                Console.WriteLine("CheckUpdate----------------------------------------------------");
                Console.WriteLine("version================" + versionNO);
                Console.WriteLine("TimeStamp================" + updateInfo.TimeStamp);
                // An empty or missing time value means no update is offered: the update option is
                // hidden, and the two remaining options and the marker are resized to fill its
                // space.
                if (System.String.IsNullOrEmpty(updateInfo.TimeStamp))
                {
                    this.borderUpdate.Visibility = Visibility.Hidden;
                    this.borderExit.Height = 86;
                    this.borderExit.Margin = new Thickness(0, 25, 0, 0);
                    this.borderUninstall.Height = 86;
                    this.borderUninstall.Margin = new Thickness(0, 15, 0, 0);
                    this.indexAnchor.Height = 84;
                }
                else
                {
                    this.borderUpdate.Visibility = Visibility.Visible;
                }
            }
            catch(Exception ex)
            {
                // Any failure, whether in fetching, parsing or reading, hides the update option
                // rather than stopping the window from loading.
                Console.WriteLine("CheckUpdate error=" + ex.ToString());
                this.borderUpdate.Visibility = Visibility.Hidden;
                this.borderExit.Height = 86;
                this.borderExit.Margin = new Thickness(0, 25, 0, 0);
                this.borderUninstall.Height = 86;
                this.borderUninstall.Margin = new Thickness(0, 15, 0, 0);
                this.indexAnchor.Height = 84;
            }
            Console.WriteLine("CheckUpdate----------------------------------------------------");
            // Re-applies the current selection now that the update option's visibility is known,
            // so the marker offsets in OnIndexBtnSelected match the final layout.
            this.OnIndexBtnSelected(this._currentSelectedIndexBtn);
        }
    }
}

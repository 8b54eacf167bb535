/*
 * Shown during startup when .NET 4.5 is not detected; its button opens the download page from
 * App.DownLoadURLs, falling back to a built-in link while Net45Url is unset, then closes the
 * window.
 */
using System.Windows;
using EvriVio.Uninstall;

namespace EvriVio.Setup
{
    /// <summary>
    /// DoNetCheckingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DoNetCheckingWindow : Window
    {
        public DoNetCheckingWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(App.DownLoadURLs.Net45Url))
                MainWindow.OpenBrowser("https://cdn1.fontvendor.example/fontcool/download/dotNetfx45_full_x86_x64.exe");
            else
                MainWindow.OpenBrowser(App.DownLoadURLs.Net45Url);

            Close();
        }
    }
}

/*
 * Modal error dialog shown by the application's crash handler. ShowDlg attaches it to
 * App.ActiveWindow when one is set and returns the dialog result, which the close button sets to
 * false.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriVio.Setup
{
    /// <summary>
    /// SelfErrorBox.xaml 的交互逻辑
    /// </summary>
    public partial class SelfErrorBox : Window
    {
        public static bool? ShowDlg()
        {
            var box = new SelfErrorBox();
            // Any exception from assigning Owner is ignored, so the dialog still opens without an
            // owner.
            try
            {
                if (App.ActiveWindow != null)
                    box.Owner = App.ActiveWindow;
            }
            catch
            {
            }
            return box.ShowDialog();
        }

        public SelfErrorBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 关闭并将对话框结果设置为false
        /// </summary>
        private void button_close(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}

/*
 * Modal message dialog with either one button or a yes/no pair. Each static Show overload builds
 * the box, attaches it to App.ActiveWindow when one is set, fills in the text and returns
 * ShowDialog's result: true for confirm, false for no or cancel.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriVio.Setup
{
    /// <summary>
    /// SelfMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class SelfMessageBox : Window
    {
        public enum MessageBoxType
        {
            Nomal,
            YesAndNo
        }
        /// <summary>
        /// Kept so Close_Click knows which result the close button should give.
        /// </summary>
        private MessageBoxType messageBoxType = MessageBoxType.Nomal;

        public SelfMessageBox(MessageBoxType defaultButtontype)
        {
            InitializeComponent();
            messageBoxType = defaultButtontype;

            // Uses Hidden rather than Collapsed, so the unused button grid still keeps its layout
            // space.
            switch (defaultButtontype)
            {
                case MessageBoxType.Nomal:
                    grid_onebutton.Visibility = Visibility.Visible;
                    grid_twobutton.Visibility = Visibility.Hidden;
                    break;
                case MessageBoxType.YesAndNo:
                    grid_onebutton.Visibility = Visibility.Hidden;
                    grid_twobutton.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Closing a one-button box counts as acknowledgement (true); closing a yes/no box
            // counts as no (false).
            if (messageBoxType == MessageBoxType.Nomal)
            {
                DialogResult = true;
            }
            else
            {
                DialogResult = false;
            }

            Close();
        }

        private void button_yes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void button_no_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        public static bool? Show(string message, MessageBoxType defaultButtontype=MessageBoxType.Nomal)
        {
            var box = new SelfMessageBox(defaultButtontype);
            // A failure while setting Owner is swallowed and the box opens unowned.
            try
            {
                if (App.ActiveWindow != null)
                    box.Owner = App.ActiveWindow;
            }
            catch
            {
            }
            box.Message = message;
            return box.ShowDialog();
        }

        public static bool? Show(string message, MessageBoxType defaultButtontype, string cancelText, string confirmText)
        {
            var box = new SelfMessageBox(defaultButtontype);
            try
            {
                if (App.ActiveWindow != null)
                    box.Owner = App.ActiveWindow;
            }
            catch
            {
            }
            box.Message = message;
            // Replaces the button captions; the other overload leaves the buttons' existing
            // captions as they are.
            box.CancelText = cancelText;
            box.ConfirmText = confirmText;
            return box.ShowDialog();
        }

        public string Message
        {
            get { return textBlock.Text; }
            set {
                textBlock.Text = value;
                // A null or empty message collapses the text block so no blank line is left, e.g.
                // Show("") shows only the buttons.
                if (string.IsNullOrEmpty(value))
                {
                    textBlock.Visibility = Visibility.Collapsed;
                }
                else
                {
                    textBlock.Visibility = Visibility.Visible;
                }
            }
        }

        public string CancelText
        {
            // Returns whatever was last assigned to the button's content, as a string.
            get { return cancelButton.Content.ToString(); }
            set { cancelButton.Content = value; }
        }

        public string ConfirmText
        {
            get { return confirmButton.Content.ToString(); }
            set { confirmButton.Content = value; }
        }
    }
}

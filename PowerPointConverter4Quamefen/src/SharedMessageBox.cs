/*
 * Builds a WPF message window in code and shows it modally, tracking the open one in _window so
 * that a new Show or a Close shuts it first. Show re-runs itself on the application dispatcher
 * when called off the UI thread. It then lays out an icon, the wrapped message and one button per
 * answer, and blocks in ShowDialog. Close clears the field and closes the window on that window's
 * own dispatcher, which makes the pending Show return.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace GarreNix.Windows
{
    /// <summary>
    /// A message box that the whole program shares, so that two never stack: showing one, or
    /// Close, closes the one still open. Callable from any thread; the box runs on the UI thread.
    /// </summary>
    public class SharedMessageBox
    {
        public static SharedMessageBox Default { get; } = new SharedMessageBox();

        private Window _window;

        public MessageBoxResult Show(string message, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            return Show(message, caption, button, image, MessageBoxResult.None);
        }

        /// <summary>
        /// A box closed without a button's click answers defaultResult.
        /// </summary>
        public MessageBoxResult Show(string message, string caption, MessageBoxButton button, MessageBoxImage image,
            MessageBoxResult defaultResult)
        {
            // Application.Current is required; a worker thread's call waits inside Invoke until
            // the box is answered, then gets its result.
            var dispatcher = Application.Current.Dispatcher;
            if (!dispatcher.CheckAccess())
                return dispatcher.Invoke(() => Show(message, caption, button, image, defaultResult));

            Close();
            // Only a button's Click overwrites this, so closing by the title bar or through Close
            // answers defaultResult.
            var result = defaultResult;
            var buttons = new StackPanel {Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right};
            // Any button value other than OK, OKCancel and YesNo gets Yes, No and Cancel.
            var answers = button == MessageBoxButton.OK ? new[] {MessageBoxResult.OK}
                : button == MessageBoxButton.OKCancel ? new[] {MessageBoxResult.OK, MessageBoxResult.Cancel}
                : button == MessageBoxButton.YesNo ? new[] {MessageBoxResult.Yes, MessageBoxResult.No}
                : new[] {MessageBoxResult.Yes, MessageBoxResult.No, MessageBoxResult.Cancel};
            var window = new Window
            {
                Title = caption,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            foreach (var answer in answers)
            {
                // Enter presses the button for defaultResult, or the first one when it is None (OK
                // for OKCancel, for example); Escape presses Cancel where that button exists.
                var answerButton = new Button
                {
                    Content = answer.ToString(),
                    MinWidth = 80,
                    Margin = new Thickness(8, 0, 0, 0),
                    IsDefault = answer == defaultResult || defaultResult == MessageBoxResult.None && answer == answers[0],
                    IsCancel = answer == MessageBoxResult.Cancel,
                };
                answerButton.Click += (s, e) =>
                {
                    result = answer;
                    window.Close();
                };
                buttons.Children.Add(answerButton);
            }

            var body = new StackPanel {Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 16)};
            // MessageBoxImage.None and unmatched values give no icon, so the text stands alone.
            var icon = GetIcon(image);
            if (icon != null)
            {
                body.Children.Add(new System.Windows.Controls.Image
                {
                    Source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions()),
                    Width = 32,
                    Height = 32,
                    Margin = new Thickness(0, 0, 12, 0),
                    VerticalAlignment = VerticalAlignment.Top,
                });
            }
            body.Children.Add(new TextBlock {Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 480});
            var content = new StackPanel {Margin = new Thickness(16)};
            content.Children.Add(body);
            content.Children.Add(buttons);
            window.Content = content;

            // Only a visible main window becomes owner, since WPF refuses an owner window that has
            // not been shown.
            var owner = Application.Current.MainWindow;
            if (owner != null && owner.IsVisible) window.Owner = owner;
            _window = window;
            window.ShowDialog();
            // A box opened during ShowDialog replaces _window, so the field is cleared only when
            // it still holds this window.
            if (_window == window) _window = null;
            return result;
        }

        public void Close()
        {
            // The field is cleared before closing, so a second Close finds nothing and does
            // nothing.
            var window = _window;
            _window = null;
            window?.Dispatcher.Invoke(() => window.Close());
        }

        private static Icon GetIcon(MessageBoxImage image)
        {
            switch (image)
            {
                case MessageBoxImage.Information:
                    return SystemIcons.Information;
                case MessageBoxImage.Warning:
                    return SystemIcons.Warning;
                case MessageBoxImage.Error:
                    return SystemIcons.Error;
                case MessageBoxImage.Question:
                    return SystemIcons.Question;
                default:
                    return null;
            }
        }
    }
}

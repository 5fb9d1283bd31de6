// Stand-in for the HandyControl WPF library, which is not served here. It holds only the types
// and members the main client uses, each doing its plain job with WPF's own controls, under the
// library's XAML namespace.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]
[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Data")]
[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Interactivity")]

namespace HandyControl.Data
{
    public enum ShowAnimation
    {
        None,
        Fade
    }
}

namespace HandyControl.Interactivity
{
    public static class ControlCommands
    {
        /// <summary>Closes the window that holds the element given as the parameter.</summary>
        public static ICommand CloseWindow { get; } = new CloseWindowCommand();

        private class CloseWindowCommand : ICommand
        {
            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter)
            {
                if (parameter is DependencyObject element)
                    Window.GetWindow(element)?.Close();
            }
        }
    }
}

namespace HandyControl.Controls
{
    /// <summary>A row of buttons (radio buttons) kept side by side.</summary>
    public class ButtonGroup : ItemsControl
    {
        public ButtonGroup()
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panel);
        }
    }

    public class TextBox : System.Windows.Controls.TextBox
    {
    }

    /// <summary>The placeholder text of a text box, drawn in grey behind it while it is empty.</summary>
    public static class InfoElement
    {
        public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.RegisterAttached(
            "Placeholder", typeof(string), typeof(InfoElement), new PropertyMetadata(string.Empty, (d, e) =>
            {
                if (d is System.Windows.Controls.TextBox textBox)
                {
                    VisualBrush hint = new VisualBrush(new TextBlock { Text = (string)e.NewValue, Foreground = System.Windows.Media.Brushes.Gray, Margin = new Thickness(4, 2, 0, 0) })
                    {
                        Stretch = System.Windows.Media.Stretch.None,
                        AlignmentX = AlignmentX.Left,
                        AlignmentY = AlignmentY.Center
                    };
                    void Update() => textBox.Background = string.IsNullOrEmpty(textBox.Text) ? hint : System.Windows.Media.Brushes.White;
                    textBox.TextChanged += (s, args) => Update();
                    Update();
                }
            }));

        public static void SetPlaceholder(DependencyObject element, string value) => element.SetValue(PlaceholderProperty, value);

        public static string GetPlaceholder(DependencyObject element) => (string)element.GetValue(PlaceholderProperty);
    }

    /// <summary>A busy indicator.</summary>
    public class LoadingCircle : ProgressBar
    {
        public LoadingCircle()
        {
            IsIndeterminate = true;
            Width = 120;
            Height = 6;
        }
    }

    /// <summary>Shows the picture at Uri (a gif shows its first frame).</summary>
    public class GifImage : Image
    {
        public static readonly DependencyProperty UriProperty = DependencyProperty.Register(
            "Uri", typeof(Uri), typeof(GifImage), new PropertyMetadata(null, (d, e) =>
            {
                ((GifImage)d).Source = e.NewValue == null ? null : new BitmapImage((Uri)e.NewValue);
            }));

        public Uri Uri
        {
            get { return (Uri)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None)
        {
            return System.Windows.MessageBox.Show(messageBoxText, caption, button, icon);
        }
    }

    /// <summary>A borderless window in the bottom-right corner of the work area holding the content.</summary>
    public class Notification : Window
    {
        public static Notification Show(object content, HandyControl.Data.ShowAnimation showAnimation = HandyControl.Data.ShowAnimation.None, bool staysOpen = false)
        {
            if (content is FrameworkElement element && Window.GetWindow(element) is Notification old)
            {
                old.Content = null;
                old.Close();
            }
            Notification notification = new Notification
            {
                Content = content,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = null,
                ShowInTaskbar = false,
                Topmost = true,
                ShowActivated = false,
                SizeToContent = SizeToContent.WidthAndHeight
            };
            notification.Loaded += (s, e) =>
            {
                notification.Left = SystemParameters.WorkArea.Right - notification.ActualWidth - 10;
                notification.Top = SystemParameters.WorkArea.Bottom - notification.ActualHeight - 10;
            };
            if (showAnimation == HandyControl.Data.ShowAnimation.Fade)
            {
                notification.Opacity = 0;
                notification.Loaded += (s, e) => notification.BeginAnimation(OpacityProperty, new DoubleAnimation(1, TimeSpan.FromMilliseconds(300)));
            }
            notification.Show();
            return notification;
        }
    }
}

/*
 * Builds, in code, a small borderless progress window with a status line and a bar that starts
 * indeterminate; callers change both through UpdateProgress.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BririTia
{
    public class ZalletoExportProgress : Window
    {
        private ProgressBar _progressBar;
        private TextBlock _textBlock;

        public ZalletoExportProgress()
        {
            this.Title = "Zalleto Studio";
            this.Width = 420;
            this.Height = 130;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.WindowStyle = WindowStyle.None;
            this.ResizeMode = ResizeMode.NoResize;
            this.BorderThickness = new Thickness(1);
            // With no window chrome, this one-pixel border is the only edge around the white
            // content.
            this.BorderBrush = new SolidColorBrush(Color.FromRgb(226, 232, 240));
            this.Background = new SolidColorBrush(Colors.White);

            StackPanel stack = new StackPanel { Margin = new Thickness(25) };

            _textBlock = new TextBlock
            {
                Text = "Préparation de la maquette Zalleto...",
                Margin = new Thickness(0, 0, 0, 15),
                FontWeight = FontWeights.Bold,
                FontSize = 13,
                Foreground = new SolidColorBrush(Color.FromRgb(30, 41, 59))
            };

            _progressBar = new ProgressBar
            {
                Height = 10,
                IsIndeterminate = true,
                Foreground = new SolidColorBrush(Color.FromRgb(79, 70, 229))
            };

            stack.Children.Add(_textBlock);
            stack.Children.Add(_progressBar);
            this.Content = stack;
        }

        public void UpdateProgress(string status, bool isIndeterminate = true)
        {
            _textBlock.Text = status;
            _progressBar.IsIndeterminate = isIndeterminate;
            // Invoking an empty action at Background priority makes the dispatcher first run
            // pending higher-priority work, such as layout and rendering. This lets the new text
            // and bar state appear even while the caller keeps the UI thread busy.
            this.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Background);
        }
    }
}

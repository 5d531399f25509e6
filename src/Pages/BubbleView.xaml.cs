using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CaltaTo.Pages
{
    /// <summary>
    /// Small window in the lower right corner of the working area that shows the content of a
    /// BubbleViewModel, and folds away before it closes.
    /// </summary>
    public partial class BubbleView : Window
    {
        public BubbleView()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Left = SystemParameters.WorkArea.Right - ActualWidth - 16;
            Top = SystemParameters.WorkArea.Bottom - ActualHeight - 16;
        }

        /// <summary>
        /// Folds the bubble down to its bottom edge in 200 ms, then runs onCompleted.
        /// </summary>
        public void CollapseAnimation(Action onCompleted)
        {
            var animation = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(200));
            animation.Completed += (s, e) => onCompleted();
            BubbleScale.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
        }
    }
}

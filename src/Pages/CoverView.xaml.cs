using System.Windows;

namespace CaltaTo.Pages
{
    /// <summary>
    /// Transparent window laid over the main window's board area, so that the mask, the video
    /// cover, the exam info page and the pending list show above the native board.
    /// </summary>
    public partial class CoverView : Window
    {
        private static CoverView _instance = null;
        private static readonly object _Lock = new object();

        /// <summary>
        /// The constructor stores each new window, so once the window manager has built the
        /// shown cover, GetInstance returns that one.
        /// </summary>
        public static CoverView GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new CoverView();
                }
            }
            return _instance;
        }

        public CoverView()
        {
            _instance = this;
            InitializeComponent();
            // Owned by the main window: it stays above it, and minimises and closes with it.
            Owner = MainView.GetInstance();
        }

        /// <summary>
        /// Moves the cover onto the board area (screen pixels turned into WPF units) and gives it
        /// the area's size.
        /// </summary>
        public void SetWindowPosition()
        {
            FrameworkElement board = WhiteBoardView.GetInstance().borderWhiteBoard;
            Point topLeft = board.PointToScreen(new Point(0, 0));
            topLeft = PresentationSource.FromVisual(board).CompositionTarget.TransformFromDevice.Transform(topLeft);
            Left = topLeft.X;
            Top = topLeft.Y;
            SetCoverSize();
        }

        /// <summary>
        /// Gives the cover the board area's current size.
        /// </summary>
        public void SetCoverSize()
        {
            FrameworkElement board = WhiteBoardView.GetInstance().borderWhiteBoard;
            Width = board.ActualWidth;
            Height = board.ActualHeight;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetWindowPosition();
        }
    }
}

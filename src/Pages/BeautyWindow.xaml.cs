using System.Windows;

namespace CaltaTo.Pages
{
    /// <summary>
    /// Beauty settings window of the camera. One window is kept; once it is closed, the next
    /// GetInstance builds a new one, since a closed window cannot be shown again.
    /// </summary>
    public partial class BeautyWindow : Window
    {
        private static BeautyWindow _instance = null;
        private static readonly object _Lock = new object();

        public static BeautyWindow GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new BeautyWindow();
                }
            }
            return _instance;
        }

        public BeautyWindow()
        {
            InitializeComponent();
            Closed += (s, e) => _instance = null;
        }
    }
}

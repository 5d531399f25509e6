/*
 * A user control with a static GetInstance that creates and stores a view only when none is stored
 * yet.
 */
using StyletIoC;
using System.Windows;
using System.Windows.Controls;

namespace CaltaTo.Pages
{
    /// <summary>
    /// RightTabView.xaml 的交互逻辑
    /// </summary>
    public partial class RightTabView : UserControl
    {
        public static RightTabView instance = null;
        private static object _Lock = new object();
        public static RightTabView GetInstance()
        {
            if (instance == null)
            {
                lock (_Lock)
                {
                    instance = new RightTabView();
                }
            }
            return instance;
        }

        public RightTabView()
        {
            // Unlike the other views here, this constructor does not assign instance, so a view
            // built from XAML is not what GetInstance returns.
            InitializeComponent();
        }
    }
}

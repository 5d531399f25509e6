/*
 * Hosts the whiteboard list as one shared control: GetInstance builds it on first call, each
 * constructor call records itself as the shared instance, and GetTabControlWidth reports a width
 * two units narrower than the control's rendered width.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using System.Windows;
using System.Windows.Controls;

namespace CaltaTo.Pages
{
    /// <summary>
    /// WhiteBoardListView.xaml 的交互逻辑
    /// </summary>
    public partial class WhiteBoardListView : UserControl
    {
        private static object _Lock = new object();
        private static WhiteBoardListView _WhiteBoardListView = null;
        public static WhiteBoardListView GetInstance()
        {
            if (_WhiteBoardListView == null)
            {
                lock (_Lock)
                {
                    _WhiteBoardListView = new WhiteBoardListView();
                }
            }
            return _WhiteBoardListView;
        }
        public WhiteBoardListView()
        {
            InitializeComponent();
            _WhiteBoardListView = this;
        }
        public double GetTabControlWidth()
        {
            // ActualWidth is zero until the control has been laid out, so this returns -2 before
            // then.
            return this.ActualWidth - 2;
        }
    }
}

/*
 * Hosts the AI study panel, with no code beyond component setup.
 */
using System.Windows.Controls;

namespace CaltaTo.Pages
{
    public partial class AiStudyPanelView : UserControl
    {
        #region Init
        public AiStudyPanelView()
        {
            InitializeComponent();
        }
        #endregion
    }
}

using System.Windows;

namespace CaltaTo.Pages
{
    /// <summary>
    /// Statistics window of the AI study: elapsed time and the in-progress and finished lists.
    /// </summary>
    public partial class AiStudyStaticsView : Window
    {
        public AiStudyStaticsView()
        {
            InitializeComponent();
        }
    }
}

using System.Windows.Controls;

namespace CaltaTo.Pages
{
    /// <summary>
    /// View of AiExerciseInfoViewModel; the exercise page itself is shown by the standard
    /// courseware's info view.
    /// </summary>
    public partial class AiExerciseInfoView : UserControl
    {
        public AiExerciseInfoView()
        {
            InitializeComponent();
        }
    }
}

using Stylet;

namespace CaltaTo.Pages
{
    /// <summary>
    /// Info page of the AI exercises. The exercises open in the standard courseware's H5 page,
    /// whose view model fills AiExerciseManager's slots (SetAdress, ShowExamInfoCover, the page
    /// count and index); building this view model preloads that page, so the exercise list can
    /// switch pages as soon as it has loaded.
    /// </summary>
    public class AiExerciseInfoViewModel : Screen
    {
        private static AiExerciseInfoViewModel _instance = null;
        private static readonly object _Lock = new object();

        public static AiExerciseInfoViewModel GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new AiExerciseInfoViewModel();
                }
            }
            return _instance;
        }

        public AiExerciseInfoViewModel()
        {
            _instance = this;
            StandardCoursewareInfoViewModel.GetInstance();
        }
    }
}

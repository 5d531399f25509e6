using CaltaTo.Model;
using System;
using System.Collections.Generic;

namespace CaltaTo.BLL
{
    /// <summary>
    /// The AI exercises and the one shown (ActivePage), whose H5 work page is set through
    /// SetAdress. The view models hook their handlers into the Action slots.
    /// </summary>
    public static class AiExerciseManager
    {
        public static Action<int> ScrollToIndex;
        public static Action<AiExercise> SetAdress;
        public static Action<string> ShowExamInfoCover;
        public static Action UpdateTotalPageCount;
        public static Action UpdateCurrentIndex;
        public static Action<bool> UpdateAnimationDisplay;

        public static AiExercise ActivePage { get; set; }

        /// <summary>Makes page the active one and, when show is set, shows its work page; then calls back.</summary>
        public static void SwitchToPage(AiExercise page, bool show, Action<AiExercise> onSwitched)
        {
            if (page == null) return;
            ActivePage = page;
            if (show)
            {
                SetAdress?.Invoke(page);
                ShowExamInfoCover?.Invoke("true");
                UpdateAnimationDisplay?.Invoke(false);
            }
            UpdateTotalPageCount?.Invoke();
            UpdateCurrentIndex?.Invoke();
            onSwitched?.Invoke(page);
        }

        /// <summary>Switches to the exercise after ActivePage; at the last one nothing happens.</summary>
        public static void GoToNext(IList<AiExercise> exercises, bool show, Action<AiExercise> onSwitched)
        {
            SwitchToPage(PageList.Neighbour(exercises, ActivePage, 1), show, onSwitched);
        }

        /// <summary>Switches to the exercise before ActivePage; at the first one nothing happens.</summary>
        public static void GoToPreview(IList<AiExercise> exercises, bool show, Action<AiExercise> onSwitched)
        {
            SwitchToPage(PageList.Neighbour(exercises, ActivePage, -1), show, onSwitched);
        }

        /// <summary>Scrolls the exercise list to ActivePage.</summary>
        public static void SetSelected(IList<AiExercise> exercises)
        {
            int index = exercises.IndexOf(ActivePage);
            if (index >= 0) ScrollToIndex?.Invoke(index);
        }
    }
}

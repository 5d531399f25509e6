/*
 * Offers two praise options. Each one asks SmallClassPkViewModel to open a praise list, chosen by
 * a mode string, and then closes the selection window. The excellent-student option records a user
 * action first.
 */
using System.Windows;
using CaltaTo.BLL;
using Stylet;

namespace CaltaTo.Pages
{
    internal class SelectSmallClassPraiseViewModel : Screen
    {
        private static SelectSmallClassPraiseViewModel _instance = null;
        private static object _Lock = new object();
        public static SelectSmallClassPraiseViewModel GetInstance()
        {
            if (_instance is null)
            {
                lock (_Lock)
                {
                    _instance = new SelectSmallClassPraiseViewModel();
                }
            }
            return _instance;
        }
        public SelectSmallClassPraiseViewModel()
        {
            _instance = this;
        }

        /// <summary>
        /// The order is: record the action, open the list in "PraiseExcellentStudent" mode, then
        /// close this window.
        /// </summary>
        public void PraiseExcellentStudentClick()
        {
            UserActionManager.LookupExcellentStudentListAction();
            SmallClassPkViewModel.GetInstance().GotoPraiseList("PraiseExcellentStudent");
            CloseWindow();
        }
        public void PraiseSmallClassClick()
        {
            SmallClassPkViewModel.GetInstance().GotoPraiseList("PraiseSmallClass");
            CloseWindow();
        }

        public void CloseWindow()
        {
            SelectSmallClassPraiseView.GetInstance().CloseWindow();
        }
    }   
}

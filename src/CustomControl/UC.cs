using CaltaTo.Pages;

namespace CaltaTo.CustomControl
{
    /// <summary>
    /// Shortcuts to the program's own dialogs.
    /// </summary>
    public static class UC
    {
        /// <summary>Shows the text in the main window's alert box (MessageViewModel).</summary>
        public static void ShowMessageDialog(string text)
        {
            MainViewModel.GetInstance().ShowAlert(text);
        }
    }
}

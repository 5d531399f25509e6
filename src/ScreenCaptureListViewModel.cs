/*
 * Shows capturable screen sources in ScreenList and starts capturing the one the user picks, then
 * closes the list window. It uses the same shared-instance pattern as the other view models, with
 * the constructor storing itself.
 */
using System.Collections.ObjectModel;
using CaltaTo.BLL;
using CaltaTo.Model;
using Stylet;

namespace CaltaTo.Pages
{
    public class ScreenCaptureListViewModel : Screen
    {
        private static ScreenCaptureListViewModel _instance = null;
        private static object _Lock = new object();
        public static ScreenCaptureListViewModel GetInstance()
        {
            if (_instance is null)
            {
                lock (_Lock)
                {
                    _instance = new ScreenCaptureListViewModel();
                }
            }
            return _instance;
        }
        public ScreenCaptureListViewModel()
        {
            _instance = this;
        }
        private ObservableCollection<ScreenItem> _ScreenList = new ObservableCollection<ScreenItem>();

        public ObservableCollection<ScreenItem> ScreenList
        {
            get => _ScreenList;
            set
            {
                // Replacing the list with the same collection raises nothing. Adding items to the
                // existing collection notifies through ObservableCollection itself.
                if (Equals(_ScreenList, value))
                {
                    return;
                }

                _ScreenList = value;
                OnPropertyChanged(nameof(ScreenList));
            }
        }


        public void StartScreenCapture(ScreenItem source)
        {
            // The order is: start the SDK capture, mark the interaction view model as capturing,
            // then close the list window.
            SdkManager.StartScreenCapture(source.SourceId.ToInt32());
            InteractionViewModel.GetInstance().IsScreenCapture = true;
            ScreenCaptureListView.GetInstance().Close();
        }
    }
}

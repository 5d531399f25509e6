/*
 * Shows given content as a named bubble screen and keeps each constructed bubble in a static
 * registry keyed by name, so any code can close one by name. The constructor registers the
 * instance and sets its content only when the name is free.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using CaltaTo.Model;
using Stylet;

namespace CaltaTo.Pages
{
    public class BubbleViewModel : Screen
    {
        /// <summary>
        /// Fits a 1366x768 layout to the working area, so a 1920x1040 area gives 1.41 and 1.35 and
        /// the smaller, 1.35, wins.
        /// </summary>
        public double ScaleValue => System.Math.Min(System.Windows.Forms.SystemInformation
                                                        .WorkingArea.Width / 1366f,
            System.Windows.Forms.SystemInformation.WorkingArea.Height / 768f);

        private object _customControl;

        public object CustomControl
        {
            get => _customControl;
            set
            {
                if (Equals(_customControl, value)) return;
                _customControl = value;
                OnPropertyChanged(nameof(CustomControl));
            }
        }

        public static Dictionary<string, BubbleViewModel> BubbleDics = new Dictionary<string, BubbleViewModel>();

        public BubbleViewModel(string name, object content)
        {
            if (BubbleDics.TryAdd(name, this))
                CustomControl = content;
        }

        public static void CloseBubble(string bubbleName)
        {
            DispatcherManager.BeginInvoke(() => 
            {
                if (BubbleDics.ContainsKey(bubbleName))
                {
                    BubbleViewModel vm = BubbleDics[bubbleName];
                    BubbleView view = vm.View as BubbleView;
                    // The entry is removed and the screen closed only once the collapse animation
                    // completes, so the name stays taken until then.
                    view.CollapseAnimation(() =>
                    {
                        BubbleDics.Remove(bubbleName);
                        vm.RequestClose();
                    });

                }
            }, DispatcherPriority.Normal);
        }
    }
}

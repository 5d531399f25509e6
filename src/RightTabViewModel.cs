/*
 * Drives a right-hand tab strip with four tabs: Test, Interaction, MediaList and CoursewareList.
 * Each tab's look is a string state, "Select" or "Default", the panel shown is ActiveContent, and
 * IsExpand opens or collapses the area. RightTabClick is the entry point. Clicking the selected
 * tab toggles expansion. Clicking another tab selects it, resets the other three to "Default" and
 * forces expansion. Either way ActiveContent becomes that tab's shared view model. IsExpand's
 * setter sets ExpandContentWidth, pushes the state to the whiteboard view model and starts the
 * whiteboard view's expand or collapse animation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Stylet;

namespace CaltaTo.Pages
{
    public class RightTabViewModel : Screen
    {
        /// <summary>
        /// Shared instance. The constructor also stores this, so the most recently constructed
        /// object is what GetInstance returns, whether it was built here or elsewhere.
        /// </summary>
        private static RightTabViewModel _instance = null;
        private static object _Lock = new object();
        public static RightTabViewModel GetInstance()
        {
            if (_instance is null)
            {
                lock (_Lock)
                {
                    // Runs only when no instance exists yet; the constructor itself assigns
                    // _instance.
                    _instance = new RightTabViewModel();
                }
            }
            return _instance;
        }
        public RightTabViewModel()
        {
            _instance = this;
            // At start-up the courseware tab is marked "Select" and the other three stay
            // "Default". The field initializer below runs before this body, so ActiveContent
            // starts as the interaction view model.
            CoursewareListSelect = "Select";
        }


        /// <summary>
        /// Building a RightTabViewModel always calls InteractionViewModel.GetInstance() through
        /// this initializer.
        /// </summary>
        private object _ActiveContent = InteractionViewModel.GetInstance();
        public object ActiveContent
        {
            get => _ActiveContent;
            set
            {
                // Setting the same panel object again raises no notification.
                if (Equals(_ActiveContent, value))
                {
                    return;
                }
                _ActiveContent = value;
                OnPropertyChanged(nameof(ActiveContent));
            }
        }

        private string _testSelect = "Default";
        /// <summary>
        /// Same wrapper pattern as the other private properties here. It notifies both the public
        /// and the private name on a real change, and the public setter then repeats the
        /// notification.
        /// </summary>
        private string _TestSelect
        {
            get => _testSelect;
            set
            {
                if (string.Equals(_testSelect, value, StringComparison.Ordinal))
                {
                    return;
                }
                _testSelect = value;
                OnPropertyChanged(nameof(TestSelect));
                OnPropertyChanged(nameof(_TestSelect));
            }
        }
        public string TestSelect
        {
            get { return _TestSelect; }
            set
            {
                if (string.Equals(TestSelect, value, StringComparison.Ordinal))
                    return;
                _TestSelect = value;

                this.NotifyOfPropertyChange(() => TestSelect);//隐装更新布局
                OnPropertyChanged(nameof(TestSelect)); //静态前端布局更新
            }
        }


        /// <summary>
        /// Width of the expanded area: 0 when collapsed and 190 when expanded, as set only by
        /// IsExpand.
        /// </summary>
        private int _expandContentWidth = 0;
        private int _ExpandContentWidth
        {
            get => _expandContentWidth;
            set
            {
                if (_expandContentWidth == value)
                {
                    return;
                }
                _expandContentWidth = value;
                OnPropertyChanged(nameof(ExpandContentWidth));
                OnPropertyChanged(nameof(_ExpandContentWidth));
            }
        }
        public int ExpandContentWidth
        {
            get { return _ExpandContentWidth; }
            set
            {
                if (ExpandContentWidth == value)
                    return;
                _ExpandContentWidth = value;

                this.NotifyOfPropertyChange(() => ExpandContentWidth);//隐装更新布局
                OnPropertyChanged(nameof(ExpandContentWidth)); //静态前端布局更新
            }
        }

        private string _interactionSelect = "Default";
        private string _InteractionSelect
        {
            get => _interactionSelect;
            set
            {
                if (string.Equals(_interactionSelect, value, StringComparison.Ordinal))
                {
                    return;
                }
                _interactionSelect = value;
                OnPropertyChanged(nameof(InteractionSelect));
                OnPropertyChanged(nameof(_InteractionSelect));
            }
        }
        public string InteractionSelect
        {
            get { return _InteractionSelect; }
            set
            {
                if (string.Equals(InteractionSelect, value, StringComparison.Ordinal))
                    return;
                _InteractionSelect = value;

                this.NotifyOfPropertyChange(() => InteractionSelect);//隐装更新布局
                OnPropertyChanged(nameof(InteractionSelect)); //静态前端布局更新
            }
        }

        private string _mediaListSelect = "Default";
        private string _MediaListSelect
        {
            get => _mediaListSelect;
            set
            {
                if (string.Equals(_mediaListSelect, value, StringComparison.Ordinal))
                {
                    return;
                }
                _mediaListSelect = value;
                OnPropertyChanged(nameof(MediaListSelect));
                OnPropertyChanged(nameof(_MediaListSelect));
            }
        }
        public string MediaListSelect
        {
            get { return _MediaListSelect; }
            set
            {
                if (string.Equals(MediaListSelect, value, StringComparison.Ordinal))
                    return;
                _MediaListSelect = value;

                this.NotifyOfPropertyChange(() => MediaListSelect);//隐装更新布局
                OnPropertyChanged(nameof(MediaListSelect)); //静态前端布局更新
            }
        }


        private string _coursewareListSelect = "Default";
        private string _CoursewareListSelect
        {
            get => _coursewareListSelect;
            set
            {
                if (string.Equals(_coursewareListSelect, value, StringComparison.Ordinal))
                {
                    return;
                }
                _coursewareListSelect = value;
                OnPropertyChanged(nameof(CoursewareListSelect));
                OnPropertyChanged(nameof(_CoursewareListSelect));
            }
        }
        public string CoursewareListSelect
        {
            get { return _CoursewareListSelect; }
            set
            {
                if (string.Equals(CoursewareListSelect, value, StringComparison.Ordinal))
                    return;
                _CoursewareListSelect = value;

                this.NotifyOfPropertyChange(() => CoursewareListSelect);//隐装更新布局
                OnPropertyChanged(nameof(CoursewareListSelect)); //静态前端布局更新
            }
        }


        private bool _isExpand;
        private bool _IsExpand
        {
            get => _isExpand;
            set
            {
                if (_isExpand == value)
                {
                    return;
                }
                _isExpand = value;
                OnPropertyChanged(nameof(IsExpand));
                OnPropertyChanged(nameof(_IsExpand));
            }
        }
        public bool IsExpand
        {
            get { return _IsExpand; }
            set
            {
                // Because of this early return, setting IsExpand to true while it is already
                // expanded does not replay the expand animation.
                if (IsExpand == value)
                    return;
                _IsExpand = value;
                // The backing value is assigned first, so this branch reads the new state. For
                // example, going from false to true sets the width to 190, sets the whiteboard's
                // IsRightTabExpand to true and calls RightTabExpandAnimation.
                if (_IsExpand)
                {
                    ExpandContentWidth = 190;
                    WhiteBoardViewModel.GetInstance().IsRightTabExpand = true;
                    WhiteBoardView.GetInstance().RightTabExpandAnimation();
                }
                else
                {
                    ExpandContentWidth = 0;
                    WhiteBoardViewModel.GetInstance().IsRightTabExpand = false;
                    WhiteBoardView.GetInstance().RightTabCollapsedAnimation();
                }
                this.NotifyOfPropertyChange(() => IsExpand);//隐装更新布局
                OnPropertyChanged(nameof(IsExpand)); //静态前端布局更新
            }
        }

        public void RightTabClick(object sender, EventArgs e)
        {
            // The sender must be a Button. The as-cast gives null for any other type, and reading
            // Name then throws NullReferenceException.
            var senderName = (sender as Button).Name;
            // The button's Name picks the tab. Any other name returns without changing state.
            switch (senderName)
            {
                case "Test":
                    // Example: if Test is already "Select" and expanded, a click collapses the
                    // area. If Interaction was selected, a click makes Test "Select", resets the
                    // rest and sets IsExpand to true. That call does nothing if the area is
                    // already expanded.
                    if (TestSelect == "Select")
                    {
                        IsExpand = !IsExpand;
                    }
                    else
                    {
                        TestSelect = "Select";
                        InteractionSelect = "Default";
                        MediaListSelect = "Default";
                        CoursewareListSelect = "Default";
                        IsExpand = true;
                    }

                    // This is assigned after both branches, so even a click that collapses the
                    // area leaves this tab's panel as the content.
                    ActiveContent = ExamViewModel.GetInstance();
                    break;
                case "Interaction":
                    if (InteractionSelect == "Select")
                    {
                        IsExpand = !IsExpand;
                    }
                    else
                    {
                        InteractionSelect = "Select";
                        TestSelect = "Default";
                        MediaListSelect = "Default";
                        CoursewareListSelect = "Default";
                        IsExpand = true;
                    }

                    ActiveContent = InteractionViewModel.GetInstance();
                    break;
                case "MediaList":
                    if (MediaListSelect == "Select")
                    {
                        IsExpand = !IsExpand;
                    }
                    else
                    {
                        MediaListSelect = "Select";
                        InteractionSelect = "Default";
                        TestSelect = "Default";
                        CoursewareListSelect = "Default";
                        IsExpand = true;
                    }

                    ActiveContent = MediaListViewModel.GetInstance();
                    break;
                case "CoursewareList":
                    if (CoursewareListSelect == "Select")
                    {
                        IsExpand = !IsExpand;
                    }
                    else
                    {
                        CoursewareListSelect = "Select";
                        MediaListSelect = "Default";
                        InteractionSelect = "Default";
                        TestSelect = "Default";
                        IsExpand = true;
                    }

                    ActiveContent = CoursewareListViewModel.GetInstance();
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Collapses through IsExpand, so the width, the whiteboard flag and the collapse animation
        /// all follow. The tab selection states are left as they are.
        /// </summary>
        public void HideRightTab() => IsExpand = false;
    }
}

/*
 * Holds one small-class entry for data binding: a code, a name and two flags, selected and
 * selectable, that raise change notifications through Stylet's PropertyChangedBase. Each flag goes
 * through a private wrapper property that ignores equal writes and notifies both names. The public
 * property adds its own equality check and then notifies again, so one real change raises the
 * public property's notification several times.
 */
using System;
using Stylet;

namespace CaltaTo.Pages
{
    public class RedPacketSmallClass : PropertyChangedBase
    {
        private bool _isClassSelected = false;
        /// <summary>
        /// The early return means notifications fire only when the value really changes. It also
        /// notifies the public IsClassSelected, so bindings to either name refresh.
        /// </summary>
        private bool _IsClassSelected
        {
            get => _isClassSelected;
            set
            {
                if (_isClassSelected == value)
                {
                    return;
                }
                _isClassSelected = value;
                NotifyOfPropertyChange(nameof(IsClassSelected));
                NotifyOfPropertyChange(nameof(_IsClassSelected));
            }
        }
        public bool IsClassSelected
        {
            get { return _IsClassSelected; }
            set
            {
                // An equal value returns here before the wrapper is touched, so setting the same
                // value raises no notification at all.
                if (IsClassSelected == value)
                    return;
                _IsClassSelected = value;

                this.NotifyOfPropertyChange(() => IsClassSelected);//隐装更新布局
                NotifyOfPropertyChange(nameof(IsClassSelected)); //静态前端布局更新
            }
        }
        private bool _enableSelect = false;
        private bool _EnableSelect
        {
            get => _enableSelect;
            set
            {
                if (_enableSelect == value)
                {
                    return;
                }
                _enableSelect = value;
                NotifyOfPropertyChange(nameof(EnableSelect));
                NotifyOfPropertyChange(nameof(_EnableSelect));
            }
        }
        public bool EnableSelect
        {
            get { return _EnableSelect; }
            set
            {
                if (EnableSelect == value)
                    return;
                _EnableSelect = value;

                this.NotifyOfPropertyChange(() => EnableSelect);//隐装更新布局
                NotifyOfPropertyChange(nameof(EnableSelect)); //静态前端布局更新
            }
        }

        private string _SmallClassCode;
        public string SmallClassCode
        {
            get { return _SmallClassCode; }
            set
            {
                // The change test runs before the assignment. With ordinal comparison, "A" to "a"
                // counts as a change, and null to null does not. The field is always assigned, but
                // the notification fires only on a change.
                var changed = !string.Equals(_SmallClassCode, value, StringComparison.Ordinal);
                _SmallClassCode = value;
                if (changed) NotifyOfPropertyChange(() => SmallClassCode);
            }
        }

        private string _SmallClassName;
        public string SmallClassName
        {
            get { return _SmallClassName; }
            set
            {
                var changed = !string.Equals(_SmallClassName, value, StringComparison.Ordinal);
                _SmallClassName = value;
                if (changed) NotifyOfPropertyChange(() => SmallClassName);
            }
        }
    }
}

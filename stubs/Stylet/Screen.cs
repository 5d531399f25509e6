// Stand-in for Stylet: IScreen, Screen and Conductor<T>, with the members that CaltaTo calls.
using System;
using System.Windows;

namespace Stylet
{
    public interface IScreen
    {
    }

    public class Screen : PropertyChangedBase, IScreen
    {
        internal Action<bool?> closeRequested;

        public object Parent { get; set; }

        public UIElement View { get; private set; }

        public bool IsActive { get; private set; }

        protected bool AutoValidate { get; set; } = true;

        internal void AttachView(UIElement view)
        {
            View = view;
            IsActive = true;
        }

        internal void Closed()
        {
            IsActive = false;
            closeRequested = null;
            View = null;
            OnClose();
        }

        public void RequestClose(bool? dialogResult = null)
        {
            closeRequested?.Invoke(dialogResult);
        }

        protected virtual void OnClose()
        {
        }
    }

    /// <summary>
    /// Unlike Stylet's Conductor&lt;T&gt;, which conducts one active item, this stub's body is
    /// empty: it has no ActiveItem and activates nothing.
    /// </summary>
    public class Conductor<T> : Screen where T : class
    {
    }
}

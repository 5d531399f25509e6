// Stand-in for Stylet: IWindowManager and WindowManager. The view of XViewModel is the type
// named XView in the view model's assembly; it gets the view model as its DataContext and
// closes when the view model's RequestClose runs.
using System;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Stylet
{
    public interface IWindowManager
    {
        void ShowWindow(object viewModel);
        bool? ShowDialog(object viewModel);
    }

    public class WindowManager : IWindowManager
    {
        public void ShowWindow(object viewModel)
        {
            CreateWindow(viewModel).Show();
        }

        public bool? ShowDialog(object viewModel)
        {
            return CreateWindow(viewModel).ShowDialog();
        }

        public static Type LocateView(Type viewModelType)
        {
            string name = viewModelType.Name;
            if (name.EndsWith("ViewModel"))
                name = name.Substring(0, name.Length - "Model".Length);
            Type viewType = viewModelType.Assembly.GetTypes()
                .FirstOrDefault(t => t.Name == name && typeof(UIElement).IsAssignableFrom(t));
            if (viewType == null)
                throw new InvalidOperationException("No view named " + name + " for " + viewModelType.FullName);
            return viewType;
        }

        /// <summary>
        /// Makes the view of viewModel, with viewModel as its DataContext and, for a Screen, as its
        /// View. OptionalParamBinding: a view whose only constructor takes optional parameters
        /// (MessageView(MessageViewModel viewModel = null)) is made with their defaults.
        /// </summary>
        internal static UIElement CreateView(object viewModel)
        {
            var view = (UIElement)Activator.CreateInstance(LocateView(viewModel.GetType()),
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.CreateInstance | BindingFlags.OptionalParamBinding, null, null, null);
            if (view is FrameworkElement element)
                element.DataContext = viewModel;
            if (viewModel is Screen screen)
                screen.AttachView(view);
            return view;
        }

        private Window CreateWindow(object viewModel)
        {
            var element = CreateView(viewModel);
            Window window = element as Window ?? new Window { Content = element, SizeToContent = SizeToContent.WidthAndHeight };
            window.DataContext = viewModel;
            if (viewModel is Screen screen)
            {
                screen.Parent = window;
                screen.closeRequested = result =>
                {
                    try
                    {
                        if (result.HasValue && System.Windows.Interop.ComponentDispatcher.IsThreadModal)
                            window.DialogResult = result;
                        window.Close();
                    }
                    catch (InvalidOperationException)
                    {
                        // Asked from the window's own Closing handler: it is closing already.
                    }
                };
                window.Closed += (s, e) => screen.Closed();
            }
            return window;
        }
    }
}

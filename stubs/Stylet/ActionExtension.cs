// Stand-in for Stylet: the Stylet.Xaml namespace with an Action markup extension, so that XAML
// can call a view-model method by name, as in Click="{s:Action SendMsg}" or
// Command="{s:Action SetType}" CommandParameter="1". The method is looked up when the event or
// command fires, on the nearest DataContext up the element tree that has it (so an action inside
// an item template reaches the view model, not the item). For an event it may take no argument,
// the event's arguments, or the sender and the arguments; for a command, no argument or the
// command parameter.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace Stylet.Xaml
{
    [MarkupExtensionReturnType(typeof(object))]
    public class ActionExtension : MarkupExtension
    {
        public ActionExtension(string method)
        {
            Method = method;
        }

        [ConstructorArgument("method")]
        public string Method { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var target = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
            if (target?.TargetProperty is DependencyProperty property && property.PropertyType == typeof(ICommand))
                return new ActionCommand(Method, target.TargetObject as DependencyObject);
            Type handlerType = (target?.TargetProperty as EventInfo)?.EventHandlerType
                ?? (target?.TargetProperty as MethodInfo)?.GetParameters()[1].ParameterType;
            if (handlerType == null)
                return this;
            var invoker = new Invoker(Method);
            return Delegate.CreateDelegate(handlerType, invoker, typeof(Invoker).GetMethod(nameof(Invoker.Invoke)));
        }

        /// <summary>
        /// Finds the method on the nearest DataContext, from element up, whose type has it.
        /// </summary>
        internal static object FindTarget(DependencyObject element, string method, out MethodInfo info)
        {
            for (DependencyObject node = element; node != null; node = Parent(node))
            {
                object context = (node as FrameworkElement)?.DataContext ?? (node as FrameworkContentElement)?.DataContext;
                info = context?.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance);
                if (info != null)
                    return context;
            }
            throw new MissingMethodException("No DataContext above the element has the method " + method);
        }

        private static DependencyObject Parent(DependencyObject node)
        {
            if (node is Visual || node is System.Windows.Media.Media3D.Visual3D)
                return VisualTreeHelper.GetParent(node) ?? LogicalTreeHelper.GetParent(node);
            return LogicalTreeHelper.GetParent(node);
        }

        private class Invoker
        {
            private readonly string method;

            public Invoker(string method)
            {
                this.method = method;
            }

            public void Invoke(object sender, EventArgs e)
            {
                object target = FindTarget(sender as DependencyObject, method, out MethodInfo info);
                ParameterInfo[] parameters = info.GetParameters();
                // Arguments of another kind than the method takes (a plain EventArgs for a
                // RoutedEventArgs parameter, as Popup.Opened gives) are passed as null.
                object arg = parameters.Length > 0 && parameters[parameters.Length - 1].ParameterType.IsInstanceOfType(e) ? e : null;
                object[] args = parameters.Length == 0 ? new object[0]
                    : parameters.Length == 1 ? new object[] { arg }
                    : new object[] { sender, arg };
                info.Invoke(target, args);
            }
        }

        private class ActionCommand : ICommand
        {
            private readonly string method;
            private readonly DependencyObject element;

            public ActionCommand(string method, DependencyObject element)
            {
                this.method = method;
                this.element = element;
            }

            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                object target = FindTarget(element, method, out MethodInfo info);
                info.Invoke(target, info.GetParameters().Length == 0 ? new object[0] : new object[] { parameter });
            }
        }
    }
}

// Stand-in for Stylet: the Stylet.Xaml namespace with an Action markup extension, so that XAML
// can call a view-model method by name, as in Click="{s:Action SendMsg}". The method is looked
// up on the DataContext of the element when the event fires; it may take no argument, the
// event's arguments, or the sender and the arguments.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace Stylet.Xaml
{
    [MarkupExtensionReturnType(typeof(Delegate))]
    public class ActionExtension : MarkupExtension
    {
        public ActionExtension()
        {
        }

        public ActionExtension(string method)
        {
            Method = method;
        }

        [ConstructorArgument("method")]
        public string Method { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var target = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
            Type handlerType = (target?.TargetProperty as EventInfo)?.EventHandlerType
                ?? (target?.TargetProperty as MethodInfo)?.GetParameters()[1].ParameterType;
            if (handlerType == null)
                return this;
            var invoker = new Invoker(Method);
            return Delegate.CreateDelegate(handlerType, invoker, typeof(Invoker).GetMethod(nameof(Invoker.Invoke)));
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
                object target = (sender as FrameworkElement)?.DataContext ?? (sender as FrameworkContentElement)?.DataContext;
                if (target == null)
                    return;
                MethodInfo info = target.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance);
                if (info == null)
                    throw new MissingMethodException(target.GetType().FullName, method);
                ParameterInfo[] parameters = info.GetParameters();
                object[] args = parameters.Length == 0 ? new object[0]
                    : parameters.Length == 1 ? new object[] { e }
                    : new object[] { sender, e };
                info.Invoke(target, args);
            }
        }
    }
}

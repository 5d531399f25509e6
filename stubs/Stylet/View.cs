// Stand-in for Stylet: the View.Model attached property, so that XAML can host a child view model
// in a ContentControl, as in <ContentControl s:View.Model="{Binding WhiteBoard}" />. The view is
// located as WindowManager locates a window's view (XView for XViewModel), gets the view model as
// its DataContext and becomes the ContentControl's content.
using System.Windows;
using System.Windows.Controls;

namespace Stylet.Xaml
{
    public static class View
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.RegisterAttached("Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject obj)
        {
            return obj.GetValue(ModelProperty);
        }

        public static void SetModel(DependencyObject obj, object value)
        {
            obj.SetValue(ModelProperty, value);
        }

        private static void OnModelChanged(DependencyObject host, DependencyPropertyChangedEventArgs e)
        {
            if (!(host is ContentControl control))
                return;
            if (e.NewValue == null)
            {
                control.Content = null;
                return;
            }
            control.Content = WindowManager.CreateView(e.NewValue);
        }
    }
}

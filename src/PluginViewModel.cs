/*
 * Screen view model whose two public methods each display the string they receive in a message
 * box.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using Sentry;
using Stylet;
using System.Windows;

namespace CaltaTo.Pages
{
    public class PluginViewModel : Screen
    {

        public void showTest(string msg)
        {
            MessageBox.Show(msg);
        }
                
        public void setValue(string msg)
        {
            MessageBox.Show(msg);
        }
        public PluginViewModel()
        {
        }
    }
}

using CaltaTo.BLL;
using CaltaTo.BLL.DataDealHandler;
using CaltaTo.BLL.Logger;
using CaltaTo.BLL.Modules.Talking;
using CaltaTo.BLL.Socket;
using CaltaTo.Model.Enums;
using CaltaTo.ModuleCourse;
using CaltaTo.Pages.Dialog;
using CaltaTo.Utils;
using CaltaTo.Utils.Windows;
using CaltaTo.Utils.WPFConverter;
using CaltaTo.Utils.WPFStyle;
using CaltaTo.ViewModel.Student;
using CaltaTo.Pages.Teacher;

using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using CaltaTo.Model;
using CaltaTo.Properties.Langs;
using CaltaTo.Utils.Entities;

namespace CaltaTo.Pages
{
    /// <summary>
    /// Values follow declaration order, INVITE 0 through ALLOWING 4, so reordering changes the
    /// number behind each state.
    /// </summary>
    public enum ConnectInfoType
    {
        INVITE, REJECT, CONNECTING, BUSY, ALLOWING
    }
}

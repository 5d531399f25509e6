/*
 * Declares ConnectInfoType, a five-value enum with no logic, numbered from INVITE as zero to
 * ALLOWING as four.
 */
using CaltaTo.BLL;
using CaltaTo.Pages.Dialog;
using CaltaTo.Utils;

using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using CaltaTo.Model;

namespace CaltaTo.Pages
{
    public enum ConnectInfoType
    {
        INVITE, REJECT, CONNECTING, BUSY, ALLOWING
    }
}

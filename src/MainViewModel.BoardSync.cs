/*
 * Refreshes whiteboard page info once history data sync completes, but only for the teacher role.
 */
using CaltaTo.Model;
using CaltaTo.Utils;
using Stylet;
using StyletIoC;
using System.Collections.Generic;
using CaltaTo.DAL;

namespace CaltaTo.Pages
{
    public partial class MainViewModel : Conductor<IScreen>
    {
        public void OnTEBHistroyDataSyncCompleted(List<KeyValue> retList)
        {
            // Exact, case-sensitive string match; any other role skips the refresh.
            if (Const.Role == "TEACHER")
            {
                WhiteBoardListViewModel.GetInstance().UpdatePageInfo();
            }
        }
    }
}

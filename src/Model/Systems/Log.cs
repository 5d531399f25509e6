using System;

namespace CaltaTo.Model.Systems
{
    /// <summary>
    /// Log hooks for the layers under the pages: App.SetLog points them at LogHelper.
    /// </summary>
    public static class Log
    {
        public static Action<string> Info;
        public static Action<string> Warn;
        public static Action<string> Error;
    }
}

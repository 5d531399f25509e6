using System;

namespace CaltaTo.Utils
{
    public static class EnvironmentHelper
    {
        /// <summary>
        /// The program's folder, with a trailing separator, so that a relative path can be appended.
        /// </summary>
        public static string GetRootDir()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}

using System.IO;
using CaltaTo.Utils;

namespace CaltaTo.BLL
{
    /// <summary>
    /// Board screenshots: whether one may be taken now, and the folder they are kept in.
    /// </summary>
    public static class ScreenshotUtils
    {
        /// <summary>False until the boards are shown; set a few seconds after the tabs load.</summary>
        public static bool CanScreenshot { get; set; }

        /// <summary>Folder of the screenshots, under the program's folder.</summary>
        public static string CacheDir
        {
            get { return Path.Combine(EnvironmentHelper.GetRootDir(), "Screenshot"); }
        }

        /// <summary>Deletes the screenshots kept so far; the client calls it on exit.</summary>
        public static void DeleteCache()
        {
            if (Directory.Exists(CacheDir))
            {
                Directory.Delete(CacheDir, true);
            }
        }
    }
}

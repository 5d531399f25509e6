using System.Configuration;

namespace CaltaTo.BLL
{
    public static class ConfigHelper
    {
        /// <summary>
        /// The appSettings value of App.config under key, or null if it has none.
        /// </summary>
        public static string GetAppConfig(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}

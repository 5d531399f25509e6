namespace CaltaTo.Utils
{
    /// <summary>
    /// A script call for a browser window: the function and its arguments.
    /// </summary>
    public class JavascriptInfo
    {
        public string MethodName { get; set; }
        public object[] Arguments { get; set; }
    }
}

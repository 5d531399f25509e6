using System;

namespace CaltaTo.Utils
{
    /// <summary>
    /// A browser window of the render process: its name (the key it is found by), address, size and
    /// the window it is parented to.
    /// </summary>
    public class BrowserControlInfo
    {
        public IntPtr ParentHandle { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
    }
}

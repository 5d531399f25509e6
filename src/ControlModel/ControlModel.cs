namespace ControlModel
{
    /// <summary>An entry of a right-click menu: the text shown and the operation it names.</summary>
    public class MenuItem
    {
        public string Header { get; set; }
        public string Tag { get; set; }
    }

    /// <summary>An entry of a chat list; the chat message derives from it.</summary>
    public class ListBoxItem : Stylet.PropertyChangedBase
    {
        private string text;
        public string Text
        {
            get { return text; }
            set { if (text != value) { text = value; NotifyOfPropertyChange(); } }
        }
    }

    /// <summary>Native window handle of a panel, with its size and its place on the desktop.</summary>
    public class WinInfo
    {
        public int Handle { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Top { get; set; }
        public int Left { get; set; }
    }
}

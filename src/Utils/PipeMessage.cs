namespace CaltaTo.Utils
{
    /// <summary>
    /// A message over the launcher pipe, sent as one line of JSON: on arrival App calls
    /// CaltaTo.Pages.{Moudle}.GetInstance().{Action}(MsgData).
    /// </summary>
    public class PipeMessage
    {
        public string Moudle { get; set; }
        public string Action { get; set; }
        public object MsgData { get; set; }
    }
}

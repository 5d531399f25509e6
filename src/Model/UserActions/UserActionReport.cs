using System.Collections.Generic;

namespace CaltaTo.Model.UserActions
{
    /// <summary>One report to the user-action statistics server.</summary>
    public class UserActionReport
    {
        /// <summary>What the teacher did, such as StartExam or xpt_wintea_midtest.</summary>
        public string eventType { get; set; }
        public string userId { get; set; }
        public string roomNo { get; set; }
        public string courseId { get; set; }
        public string lessonId { get; set; }
        /// <summary>Unix milliseconds of the action.</summary>
        public long time { get; set; }
        /// <summary>The action's own values (member, counts, types).</summary>
        public Dictionary<string, object> values { get; set; } = new Dictionary<string, object>();
    }
}

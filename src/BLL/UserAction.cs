namespace CaltaTo.BLL
{
    /// <summary>
    /// A user action of the teacher. StandardCoursewareInfoViewModel creates one when a timed
    /// quiz ends and keeps nothing of it; the action itself is reported by UserActionManager.
    /// </summary>
    public class UserAction
    {
    }
}

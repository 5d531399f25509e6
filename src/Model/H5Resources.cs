using CaltaTo.BLL;

namespace CaltaTo.Model
{
    /// <summary>
    /// Addresses of the H5 pages. The local pages are relative to the program's folder; the callers
    /// put the folder before them and add port, token, roomId, userId and isProduction. The praise
    /// lists are server pages, format strings filled by the caller.
    /// </summary>
    public static class H5Resources
    {
        public const string MultiExamAnswer = "H5/multiExam/answer.html";
        public const string MultiExamStatic = "H5/multiExam/statics.html";
        public const string MultiRank = "H5/multiExam/rank.html";
        public const string OriginRank = "H5/exam/rank.html";
        public const string TestPaper = "H5/testPaper/index.html";
        public const string TestPaperStatics = "H5/testPaper/statics.html";
        public const string StudentVote = "H5/vote/result.html";
        public const string StudentStartVote = "H5/vote/start.html";
        public const string NotSignupStudentList = "H5/callOver/notSignup.html";
        public const string EnterRoomTest = "H5/standardCourseware/enterRoomTest.html";
        public const string WorkTest = "H5/aiExercise/workTest.html";
        public const string SmallClassPK = "H5/smallClassPk/index.html";

        private const string SmallClassPraisePage = "h5/praise/smallClass.html?pkId={0}&pageNum={1}&pageSize={2}&token={3}";
        private const string ExcellentStudentPraisePage = "h5/praise/excellentStudent.html?pkId={0}&pageNum={1}&pageSize={2}&token={3}&roomId={4}";

        /// <summary>
        /// Small-class praise page of the test server: {0} PK id, {1} page, {2} page size, {3} token.
        /// </summary>
        public static string SmallClassPraiseList
        {
            get { return ConfigHelper.GetAppConfig("TestServerAdress") + SmallClassPraisePage; }
        }

        public static string SmallClassPraiseListProduction
        {
            get { return ConfigHelper.GetAppConfig("ServerAdress") + SmallClassPraisePage; }
        }

        /// <summary>
        /// Excellent-student praise page of the test server: as the small-class page, and {4} room number.
        /// </summary>
        public static string ExcellentStudentPraiseList
        {
            get { return ConfigHelper.GetAppConfig("TestServerAdress") + ExcellentStudentPraisePage; }
        }

        public static string ExcellentStudentPraiseListProduction
        {
            get { return ConfigHelper.GetAppConfig("ServerAdress") + ExcellentStudentPraisePage; }
        }
    }
}

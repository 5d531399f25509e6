using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CaltaTo.BLL;
using CaltaTo.Model;
using Xunit;

namespace CaltaTo.Tests
{
    /// <summary>
    /// The rules of the model layer that the pages rest on.
    /// </summary>
    public class ModelTests
    {
        [Fact]
        public void PermissionsAreGrantedWithdrawnAndMissingOnesRefused()
        {
            var list = new Dictionary<PermissionType, bool>();
            PermissionExtend.AddPermission(list, PermissionType.Speak, true);
            PermissionExtend.AddPermission(list, PermissionType.Laser, true);
            PermissionExtend.AddPermission(list, PermissionType.Laser, false);

            Assert.True(PermissionExtend.HasPermission(list, PermissionType.Speak));
            Assert.False(PermissionExtend.HasPermission(list, PermissionType.Laser));
            Assert.False(PermissionExtend.HasPermission(list, PermissionType.WebInvoke));
        }

        [Fact]
        public void QuizCardStaticsCountEachOptionAndKeepTheRowsShown()
        {
            var sheet = new Answersheet { Answers = "AC", Options = AnswersheetOptions.GetOptions(SelectType.ABCD) };
            sheet.AnswersheetStatics.submits = 4;
            sheet.AnswersheetStatics.options = new Dictionary<string, int> { { "A", 3 }, { "B", 1 } };
            sheet.CalculateStatics();
            var rowA = sheet.AnswersheetStatics.AnswersheetStaticsItems[0];
            rowA.SelectUserList.Add(new Member { ID = "s1" });

            sheet.AnswersheetStatics.options = new Dictionary<string, int> { { "A", 2 }, { "B", 2 } };
            sheet.CalculateStatics();
            var rows = sheet.AnswersheetStatics.AnswersheetStaticsItems;

            Assert.Equal(new[] { "A", "B", "C", "D" }, rows.Select(r => r.AnswerText));
            Assert.Same(rowA, rows[0]);
            Assert.Single(rows[0].SelectUserList);
            Assert.Equal(new[] { 2, 2, 0, 0 }, rows.Select(r => r.Count));
            Assert.Equal(new[] { 50, 50, 0, 0 }, rows.Select(r => r.Percent));
        }

        [Fact]
        public void QuizCardShowsTheButtonsOfTheOptionSet()
        {
            var buttons = new AnswerButtonList();
            buttons.UpdateButtonVisiblity(SelectType.ABC);
            Assert.Equal(new[] { "A", "B", "C" }, buttons.Where(b => b.IsVisible).Select(b => b.Tag));

            buttons.UpdateButtonVisiblity(SelectType.YESNO);
            buttons.Select("JA", true);
            Assert.Equal(new[] { "JA", "JB" }, buttons.Where(b => b.IsVisible).Select(b => b.Tag));
            Assert.Equal("是", buttons.Single(b => b.IsSelected).Text);
        }

        [Fact]
        public void ConnectStatusMovesTheMemberBetweenTheLinkLists()
        {
            var member = new Member { ID = "link-1" };

            Assert.True(ConnectInfo.SetConnectStatus(member, ConnectStatus.Applying, ConnectType.Video));
            Assert.Contains(ConnectInfo.Invites, w => w.UserId == "link-1");
            Assert.False(ConnectInfo.SetConnectStatus(member, ConnectStatus.Applying, ConnectType.Video));

            Assert.True(ConnectInfo.SetConnectStatus(member, ConnectStatus.AudioConnecting, ConnectType.Audio));
            Assert.DoesNotContain(ConnectInfo.Invites, w => w.UserId == "link-1");
            Assert.Contains(ConnectInfo.Connecting, w => w.UserId == "link-1");
            Assert.NotNull(member.ConnectMicTime);

            Assert.True(ConnectInfo.SetConnectStatus(member, ConnectStatus.None));
            Assert.Equal(ConnectType.None, member.ConnectType);
            Assert.DoesNotContain(ConnectInfo.Connecting, w => w.UserId == "link-1");
            Assert.False(ConnectInfo.SetConnectStatus(null, ConnectStatus.Allow));
        }

        [Fact]
        public void TabsAreFoundByBoardTypeAndQuestion()
        {
            var question = new Examination { PaperId = "p1", TopicId = "t2" };
            var tabs = new ObservableCollection<TabPage>
            {
                new TabPage { Whiteboard = new Whiteboard("w1", WhiteboardType.Courseware), BaseInfo = new Courseware() },
                new TabPage { Whiteboard = new Whiteboard("w2", WhiteboardType.Examination), BaseInfo = new Examination { PaperId = "p1", TopicId = "t1" } },
                new TabPage { Whiteboard = new Whiteboard("w3", WhiteboardType.Examination), BaseInfo = new Examination { PaperId = "p1", TopicId = "t2" } }
            };

            Assert.Equal(2, tabs.Find(WhiteboardType.Examination).Count());
            Assert.Equal(3, tabs.Find(new List<WhiteboardType> { WhiteboardType.Courseware, WhiteboardType.Examination }).Count());
            Assert.Equal("w3", tabs.FindExamPage(question).Whiteboard.PageId);
            Assert.Null(tabs.FindExamPage(new Examination { PaperId = "p9", TopicId = "t2" }));
        }

        [Theory]
        [InlineData(1, "", CoursewareFileType.standard)]
        [InlineData(2, "", CoursewareFileType.Kit)]
        [InlineData(0, "http://127.0.0.1/a/slides.PNG?sign=1", CoursewareFileType.Img)]
        [InlineData(0, "http://127.0.0.1/a/page.html", CoursewareFileType.HTML)]
        [InlineData(0, "http://127.0.0.1/a/notes.pptx", CoursewareFileType.PDF)]
        public void CoursewareIsTypedByKindOrFileExtension(int type, string url, CoursewareFileType expected)
        {
            var courseware = new Courseware { type = type, url = url };
            courseware.SetCoursewareFileType();
            Assert.Equal(expected, courseware.coursewareType);
        }

        [Fact]
        public void QuizCoursewarePagesStayWithinItsQuestions()
        {
            TEuBoardWrapper.CreateBoardController();
            var quiz = new ExamCourseware { SerialNumber = "S1", MaxPage = 2 };
            quiz.ExamList.Add(new Examination { PaperId = "p", TopicId = "t1", PageId = "board-1" });
            quiz.ExamList.Add(new Examination { PaperId = "p", TopicId = "t2" });

            Assert.False(quiz.PrevPage());
            Assert.True(quiz.NextPage());
            Assert.Contains(quiz.CurrentWhiteBoard.PageId, WhiteboardManager.GetFileBoardList("#DEFAULT"));
            Assert.False(quiz.NextPage());
            Assert.True(quiz.SwitchPage(quiz.GetIndex(new Examination { PaperId = "p", TopicId = "t1" })));
            Assert.Equal("board-1", quiz.CurrentWhiteBoard.PageId);
            Assert.Equal(ExamPublishStatus.Publishing, ExamCourseware.ExamPublishStatusCouvert(1));
            Assert.Equal(ExamPublishStatus.PERIOD, ExamCourseware.ExamPublishStatusCouvert(2));
        }

        [Fact]
        public void QuestionStaticsWorkOutTheUnsubmittedAndTheRate()
        {
            var statics = new ExamStatics { MemberJoin = 40, SubmitedCount = 12 };
            statics.SetStatics();
            Assert.Equal(28, statics.UnSubmitCount);
            Assert.Equal(string.Format("{0:P0}", 0.3), statics.SubmitRateStr);

            var empty = new ExamStatics();
            empty.SetStatics();
            Assert.Equal(string.Format("{0:P0}", 0.0), empty.SubmitRateStr);
        }

        [Fact]
        public void OralScoresKeepTheirRowsAndFollowTheNewOrder()
        {
            var shown = new OralScore { UserId = "u1", Score = 60, AudioStatus = MediaPlayerStatus.Playing };
            var list = new ObservableCollection<OralScore> { shown };
            list.Update(new List<OralScore> { new OralScore { UserId = "u2", Score = 90 }, new OralScore { UserId = "u1", Score = 70 } });

            Assert.Equal(new[] { "u2", "u1" }, list.Select(s => s.UserId));
            Assert.Same(shown, list[1]);
            Assert.Equal(70, shown.Score);
            Assert.Equal(MediaPlayerStatus.Playing, shown.AudioStatus);
        }
    }
}

/*
 * Checks model rules the pages depend on. Quiz statistics are recalculated into the same row
 * objects, and quiz buttons are shown per option set. Courseware is typed from its kind or URL,
 * and exam submit counts and rate are derived. Oral score lists are reordered while their existing
 * rows are reused.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CaltaTo.BLL;
using CaltaTo.Model;
using Xunit;

namespace CaltaTo.Tests
{
    /// <summary>The rules of the model layer that the pages rest on.</summary>
    public class ModelTests
    {
        [Fact]
        public void QuizCardStaticsCountEachOptionAndKeepTheRowsShown()
        {
            // With 4 submits and A=3, B=1, the first pass builds one row for each of the four ABCD
            // options, including C and D, which are missing from the dictionary.
            var sheet = new Answersheet { Answers = "AC", Options = AnswersheetOptions.GetOptions(SelectType.ABCD) };
            sheet.AnswersheetStatics.submits = 4;
            sheet.AnswersheetStatics.options = new Dictionary<string, int> { { "A", 3 }, { "B", 1 } };
            sheet.CalculateStatics();
            var rowA = sheet.AnswersheetStatics.AnswersheetStaticsItems[0];
            // A user is put on row A so the next recalculation can be checked to keep both the row
            // object and its user list.
            rowA.SelectUserList.Add(new Member { ID = "s1" });

            // Second pass: A=2 and B=2 out of 4 submits gives 2/4 = 50% each. C and D get 0 and
            // 0%.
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
            // ABC shows only the first three of the buttons.
            buttons.UpdateButtonVisiblity(SelectType.ABC);
            Assert.Equal(new[] { "A", "B", "C" }, buttons.Where(b => b.IsVisible).Select(b => b.Tag));

            buttons.UpdateButtonVisiblity(SelectType.YESNO);
            // The YESNO set uses the tags JA and JB. Selecting JA must mark exactly one button,
            // and its Text is 是.
            buttons.Select("JA", true);
            Assert.Equal(new[] { "JA", "JB" }, buttons.Where(b => b.IsVisible).Select(b => b.Tag));
            Assert.Equal("是", buttons.Single(b => b.IsSelected).Text);
        }

        /// <summary>
        /// Kind 1 is standard even with an empty URL. Kind 0 is typed from the extension:
        /// upper-case .PNG counts as an image, and the ?sign=1 query is ignored.
        /// </summary>
        [Theory]
        [InlineData(1, "", CoursewareFileType.standard)]
        [InlineData(0, "doc/a/slides.PNG?sign=1", CoursewareFileType.Img)]
        [InlineData(0, "doc/a/page.html", CoursewareFileType.HTML)]
        public void CoursewareIsTypedByKindOrFileExtension(int type, string url, CoursewareFileType expected)
        {
            var courseware = new Courseware { type = type, url = url };
            courseware.SetCoursewareFileType();
            Assert.Equal(expected, courseware.coursewareType);
        }

        [Fact]
        public void QuestionStaticsWorkOutTheUnsubmittedAndTheRate()
        {
            // 40 joined minus 12 submitted leaves 28 unsubmitted, and 12 / 40 gives a rate of 0.3.
            var statics = new ExamStatics { MemberJoin = 40, SubmitedCount = 12 };
            statics.SetStatics();
            Assert.Equal(28, statics.UnSubmitCount);
            // The expected text goes through the same P0 format, so the check does not depend on
            // the current culture.
            Assert.Equal(string.Format("{0:P0}", 0.3), statics.SubmitRateStr);

            // A default ExamStatics with no members must give a 0 rate rather than fail on the
            // division.
            var empty = new ExamStatics();
            empty.SetStatics();
            Assert.Equal(string.Format("{0:P0}", 0.0), empty.SubmitRateStr);
        }

        [Fact]
        public void OralScoresKeepTheirRowsAndFollowTheNewOrder()
        {
            var shown = new OralScore { UserId = "u1", Score = 60, AudioStatus = MediaPlayerStatus.Playing };
            var list = new ObservableCollection<OralScore> { shown };
            // Update takes the new list's order (u2, then u1). It matches u1 by UserId and updates
            // the existing object, so its score becomes 70 while its Playing audio status is kept.
            list.Update(new List<OralScore> { new OralScore { UserId = "u2", Score = 90 }, new OralScore { UserId = "u1", Score = 70 } });

            Assert.Equal(new[] { "u2", "u1" }, list.Select(s => s.UserId));
            Assert.Same(shown, list[1]);
            Assert.Equal(70, shown.Score);
            Assert.Equal(MediaPlayerStatus.Playing, shown.AudioStatus);
        }
    }
}

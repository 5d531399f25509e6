using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using Stylet;

namespace CaltaTo.Model
{
    /// <summary>A quiz card: the question type, its options and the marked answer.</summary>
    public class Answersheet
    {
        public long QuestionId { get; set; }
        /// <summary>AnswersheetType as an int.</summary>
        public int Type { get; set; }
        /// <summary>The correct options, e.g. "AC".</summary>
        public string Answers { get; set; }
        public List<string> Options { get; set; } = new List<string>();
        public string QuestionDesc { get; set; }
        /// <summary>Publish time in unix milliseconds.</summary>
        public long CreateTime { get; set; }
        public AnswersheetStatics AnswersheetStatics { get; set; } = new AnswersheetStatics();
        public RankInfo RankInfo { get; set; } = new RankInfo();

        /// <summary>
        /// Builds one statistics row per option from the server's counts: how many chose it and the
        /// share of the submissions. Rows already shown keep their object, so the voters already
        /// loaded for an option stay with it.
        /// </summary>
        public void CalculateStatics()
        {
            var statics = AnswersheetStatics;
            var counts = statics.options ?? new Dictionary<string, int>();
            var options = Options != null && Options.Count > 0 ? Options : counts.Keys.OrderBy(k => k).ToList();
            var items = new List<AnswersheetStaticsItem>();
            foreach (var option in options)
            {
                var item = statics.AnswersheetStaticsItems.FirstOrDefault(w => w.AnswerText == option) ?? new AnswersheetStaticsItem { AnswerText = option };
                item.Count = counts.TryGetValue(option, out int count) ? count : 0;
                item.Percent = statics.submits == 0 ? 0 : item.Count * 100 / statics.submits;
                items.Add(item);
            }
            statics.AnswersheetStaticsItems = items;
        }
    }

    /// <summary>Answer figures of a quiz card as the server sends them.</summary>
    public class AnswersheetStatics : PropertyChangedBase
    {
        public string answer { get; set; }
        /// <summary>Number of students per option.</summary>
        public Dictionary<string, int> options { get; set; }
        public string submitRate { get; set; }
        public int submits { get; set; }
        public int totals { get; set; }
        public int type { get; set; }
        public int unSubmits { get; set; }
        public List<AnswersheetStaticsItem> AnswersheetStaticsItems { get; set; } = new List<AnswersheetStaticsItem>();
    }

    /// <summary>A statistics row of one option, with the students who chose it.</summary>
    public class AnswersheetStaticsItem : PropertyChangedBase
    {
        public string AnswerText { get; set; }
        public int Count { get; set; }
        /// <summary>Share of the submissions in percent.</summary>
        public int Percent { get; set; }

        private bool isUserListVisible;
        public bool IsUserListVisible
        {
            get { return isUserListVisible; }
            set { if (isUserListVisible != value) { isUserListVisible = value; NotifyOfPropertyChange(); } }
        }

        public ObservableCollection<Member> SelectUserList { get; set; } = new ObservableCollection<Member>();
    }

    public class RankInfo
    {
        public List<RankStatic> RankList { get; set; } = new List<RankStatic>();
    }

    /// <summary>A place of the quiz card's rank list.</summary>
    public class RankStatic
    {
        public string UserName { get; set; }
    }

    /// <summary>An option button of the quiz card.</summary>
    public class AnswerButton : PropertyChangedBase
    {
        /// <summary>Option key; the judge buttons carry a "J" before it.</summary>
        public string Tag { get; set; }

        private string text;
        public string Text
        {
            get { return text; }
            set { if (text != value) { text = value; NotifyOfPropertyChange(); } }
        }

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set { if (isSelected != value) { isSelected = value; NotifyOfPropertyChange(); } }
        }

        private bool isVisible;
        public bool IsVisible
        {
            get { return isVisible; }
            set { if (isVisible != value) { isVisible = value; NotifyOfPropertyChange(); } }
        }
    }

    /// <summary>The option buttons of the quiz card: A to D, and the two judge buttons.</summary>
    public class AnswerButtonList : ObservableCollection<AnswerButton>
    {
        public AnswerButtonList()
        {
            foreach (var key in new[] { "A", "B", "C", "D" })
            {
                Add(new AnswerButton { Tag = key, Text = key });
            }
            Add(new AnswerButton { Tag = "JA" });
            Add(new AnswerButton { Tag = "JB" });
            UpdateButtonVisiblity(SelectType.ABCD);
        }

        public void ClearSelection()
        {
            foreach (var button in this)
            {
                button.IsSelected = false;
            }
        }

        public void Select(string tag, bool selected)
        {
            var button = this.FirstOrDefault(w => w.Tag == tag);
            if (button != null)
            {
                button.IsSelected = selected;
            }
        }

        /// <summary>Shows the buttons of the option set and names the judge buttons after it.</summary>
        public void UpdateButtonVisiblity(SelectType selectType)
        {
            var options = AnswersheetOptions.GetOptions(selectType);
            bool judge = selectType == SelectType.RA || selectType == SelectType.TF || selectType == SelectType.YESNO;
            foreach (var button in this)
            {
                bool isJudgeButton = button.Tag.StartsWith("J");
                button.IsVisible = judge == isJudgeButton && options.Contains(button.Tag.Replace("J", ""));
            }
            string[] judgeTexts = selectType == SelectType.RA ? new[] { "√", "×" }
                : selectType == SelectType.TF ? new[] { "T", "F" }
                : new[] { "是", "否" };
            this.First(w => w.Tag == "JA").Text = judgeTexts[0];
            this.First(w => w.Tag == "JB").Text = judgeTexts[1];
        }
    }

    /// <summary>The option keys of each option set of the quiz card.</summary>
    public static class AnswersheetOptions
    {
        public static List<string> GetOptions(SelectType selectType)
        {
            switch (selectType)
            {
                case SelectType.ABC:
                    return new List<string> { "A", "B", "C" };
                case SelectType.ABCD:
                    return new List<string> { "A", "B", "C", "D" };
                default:
                    return new List<string> { "A", "B" };
            }
        }
    }

    /// <summary>The roll-call button: its count-down and the share of students signed in.</summary>
    public class CallOverBtnInfo : PropertyChangedBase
    {
        private readonly Timer timer = new Timer(1000);

        public CallOverBtnInfo()
        {
            timer.Elapsed += (s, e) =>
            {
                time -= 1;
                if (time <= 0)
                {
                    time = 0;
                    timer.Stop();
                }
                NotifyOfPropertyChange(nameof(time));
            };
        }

        /// <summary>When the last roll call started; a new one waits 60 seconds.</summary>
        public DateTime PrevCallOverTime { get; set; }
        private int callOverNum, totalNum;
        public int CallOverNum { get { return callOverNum; } set { callOverNum = value; NotifyOfPropertyChange(); } }
        public int TotalNum { get { return totalNum; } set { totalNum = value; NotifyOfPropertyChange(); } }
        /// <summary>Seconds left of the running roll call.</summary>
        public double time { get; set; }

        private bool isVisible;
        public bool IsVisible
        {
            get { return isVisible; }
            set { if (isVisible != value) { isVisible = value; NotifyOfPropertyChange(); } }
        }

        /// <summary>Counts time down by a second each second until it reaches 0.</summary>
        public void TimerStart()
        {
            timer.Start();
        }

        public void TimerStop()
        {
            timer.Stop();
        }
    }

    /// <summary>An audio or video file of the media list.</summary>
    public class MediaFile : PropertyChangedBase
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        /// <summary>Lower-case extension without the dot.</summary>
        public string Extension { get; set; }
        /// <summary>PocketPlayMediaType as a number: 0 audio, 1 video.</summary>
        public long Type { get; set; }
        public int RoomId { get; set; }

        private bool isActive;
        /// <summary>True for the file that is playing.</summary>
        public bool IsActive
        {
            get { return isActive; }
            set { if (isActive != value) { isActive = value; NotifyOfPropertyChange(); } }
        }
    }

    /// <summary>A screen or window that can be shared.</summary>
    public class ScreenItem
    {
        public string SourceId { get; set; }
    }

    /// <summary>A student who left a message while the class was off.</summary>
    public class OfflineStudentInfo
    {
        public string UserId { get; set; }
        public string OfflineTime { get; set; }
    }

    /// <summary>Offline students whose messages wait for the teacher.</summary>
    public static class PendingOfflineStudentList
    {
        private static readonly Dictionary<string, OfflineStudentInfo> students = new Dictionary<string, OfflineStudentInfo>();

        public static bool Has(OfflineStudentInfo student)
        {
            lock (students)
            {
                return students.ContainsKey(student.UserId);
            }
        }

        public static OfflineStudentInfo Get(string userId)
        {
            lock (students)
            {
                return students.TryGetValue(userId, out var student) ? student : null;
            }
        }

        public static void Add(OfflineStudentInfo student)
        {
            lock (students)
            {
                students[student.UserId] = student;
            }
        }

        public static void Remove(OfflineStudentInfo student)
        {
            lock (students)
            {
                students.Remove(student.UserId);
            }
        }
    }

    /// <summary>Offline students the teacher has dealt with; they are not listed again.</summary>
    public static class ProcessedOfflineStudentList
    {
        private static readonly HashSet<string> userIds = new HashSet<string>();

        public static bool IsProcessed(OfflineStudentInfo student)
        {
            lock (userIds)
            {
                return userIds.Contains(student.UserId);
            }
        }

        public static void Add(OfflineStudentInfo student)
        {
            lock (userIds)
            {
                userIds.Add(student.UserId);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CaltaTo.Model;
using CaltaTo.Utils;

namespace CaltaTo.BLL
{
    /// <summary>
    /// Conversions of the loosely typed values the SDKs and the server hand over, and helpers on
    /// the model's lists.
    /// </summary>
    public static partial class TypeExtension
    {
        /// <summary>The number in the text, or 0 when there is none.</summary>
        public static int ToInt32(this string value)
        {
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result))
            {
                return result;
            }
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? (int)number : 0;
        }

        /// <summary>The value as an int (text is parsed), or 0 when it is none.</summary>
        public static int ToInt32(this object value)
        {
            if (value is string text)
            {
                return text.ToInt32();
            }
            try
            {
                return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>The value as a long: text is parsed, a fraction is cut off; 0 when it is none.</summary>
        public static long ToLong(this object value)
        {
            if (value == null)
            {
                return 0;
            }
            if (value is string text)
            {
                if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long result))
                {
                    return result;
                }
                return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? (long)number : 0;
            }
            try
            {
                return (long)Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>The number in the text, or 0 when there is none.</summary>
        public static double ToDouble(this string value)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double result) ? result : 0;
        }

        /// <summary>True for "true" (any case) and for a non-zero number; false otherwise.</summary>
        public static bool ToBool(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }
            if (bool.TryParse(value.Trim(), out bool result))
            {
                return result;
            }
            return value.ToDouble() != 0;
        }

        /// <summary>Local time of a unix time in milliseconds.</summary>
        public static DateTime ToDateTime(this long unixMilliseconds)
        {
            return TimeConversion.ToDateTime(unixMilliseconds);
        }

        /// <summary>Local time of a unix time in milliseconds.</summary>
        public static DateTime ToDateTime(this double unixMilliseconds)
        {
            return TimeConversion.ToDateTime(unixMilliseconds);
        }

        /// <summary>The time written in the text (e.g. "2024-05-01 08:30:00"), or DateTime.MinValue.</summary>
        public static DateTime ToDateTime(this string value)
        {
            return DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime result) ? result : DateTime.MinValue;
        }

        /// <summary>JSON of the object.</summary>
        public static string Serialize(this object obj)
        {
            return JsonConverter.Serialize(obj);
        }

        /// <summary>The object the JSON describes, or the default for null or broken JSON.</summary>
        public static T Deserialize<T>(this string json)
        {
            return JsonConverter.Deserialize<T>(json);
        }

        /// <summary>The JSON object as nested dictionaries read with ["key"], or null.</summary>
        public static dynamic ToDictionary(this string json)
        {
            return JsonConverter.ToDictionary(json);
        }

        /// <summary>The dictionary's pairs as KeyValues, in order; null stays null.</summary>
        public static List<KeyValue> ToKeyValueList(this Dictionary<string, string> dictionary)
        {
            return dictionary?.Select(p => new KeyValue { Key = p.Key, Value = p.Value }).ToList();
        }

        /// <summary>Value of the first pair with the key, or "" when there is none.</summary>
        public static string FindValue(this List<KeyValue> list, string key)
        {
            return list?.FirstOrDefault(w => w.Key == key)?.Value ?? "";
        }

        /// <summary>Adds a message unless one with the same IM sequence number is already listed.</summary>
        public static void AddMsg(this ObservableCollection<Message> list, Message message)
        {
            if (!string.IsNullOrEmpty(message.MsgSeq) && list.Any(w => w.MsgSeq == message.MsgSeq))
            {
                return;
            }
            list.Add(message);
        }

        /// <summary>Adds a member not yet listed (by id), at the index or at the end.</summary>
        public static void AddItem(this ObservableCollection<Member> list, Member member, int index = -1)
        {
            if (list.Any(w => w.ID == member.ID))
            {
                return;
            }
            if (index >= 0 && index <= list.Count)
            {
                list.Insert(index, member);
            }
            else
            {
                list.Add(member);
            }
        }

        /// <summary>Removes the member with the member's id.</summary>
        public static void RemoveMember(this ObservableCollection<Member> list, Member member)
        {
            var listed = list.FirstOrDefault(w => w.ID == member.ID);
            if (listed != null)
            {
                list.Remove(listed);
            }
        }

        /// <summary>Lists the members again so a bound view redraws every row.</summary>
        public static void Refresh(this ObservableCollection<Member> list)
        {
            var members = list.ToList();
            list.Clear();
            foreach (var member in members)
            {
                list.Add(member);
            }
        }

        /// <summary>Adds a courseware not yet listed (by id), or replaces the listed one.</summary>
        public static void AddCourseware(this ObservableCollection<Courseware> list, Courseware courseware)
        {
            var listed = list.FirstOrDefault(w => w.id == courseware.id);
            if (listed == null)
            {
                list.Add(courseware);
            }
            else
            {
                list[list.IndexOf(listed)] = courseware;
            }
        }

        /// <summary>The tabs whose board is of the type.</summary>
        public static IEnumerable<TabPage> Find(this IEnumerable<TabPage> tabs, WhiteboardType type)
        {
            return tabs.Where(w => w.Whiteboard != null && w.Whiteboard.Type == type);
        }

        /// <summary>The tabs whose board is of one of the types.</summary>
        public static IEnumerable<TabPage> Find(this IEnumerable<TabPage> tabs, List<WhiteboardType> types)
        {
            return tabs.Where(w => w.Whiteboard != null && types.Contains(w.Whiteboard.Type));
        }

        /// <summary>The tab showing the question (same paper and topic), or null.</summary>
        public static TabPage FindExamPage(this IEnumerable<TabPage> tabs, ClassQuestion question)
        {
            return tabs.FirstOrDefault(w => w.BaseInfo is ClassQuestion shown
                && shown.PaperId == question.PaperId && shown.TopicId == question.TopicId);
        }

        public static Courseware ToCourseware(this BaseInfo info)
        {
            return info as Courseware;
        }

        public static ClassQuestion ToClassQuestion(this BaseInfo info)
        {
            return info as ClassQuestion;
        }

        public static Examination ToExamination(this BaseInfo info)
        {
            return info as Examination;
        }

        public static OralQuestion ToOralQuestion(this BaseInfo info)
        {
            return info as OralQuestion;
        }

        public static ExamCourseware ToExamCourseware(this BaseInfo info)
        {
            return info as ExamCourseware;
        }

        public static CustomCourseware ToCustomCourseware(this BaseInfo info)
        {
            return info as CustomCourseware;
        }

        /// <summary>Runs the action unless it is null.</summary>
        public static void Execute(this Action action)
        {
            action?.Invoke();
        }

        /// <summary>Hands the exception of a failed task (unwrapped) to the handler.</summary>
        public static Task Catch(this Task task, Action<Exception> handler)
        {
            return task.ContinueWith(t =>
            {
                var exception = t.Exception.InnerExceptions.Count == 1 ? t.Exception.InnerException : t.Exception;
                handler(exception);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}

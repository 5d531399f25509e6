using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;

namespace CaltaTo.BLL
{
    /// <summary>
    /// Colours the text of an oral question by the scores of a student's evaluation result.
    /// The result is an XML file that lists the words read, in order, each with its score
    /// (0 to 100):
    /// <code>
    /// &lt;result&gt;
    ///   &lt;word content="Good" score="92" /&gt;
    ///   &lt;word content="morning" score="55" /&gt;
    /// &lt;/result&gt;
    /// </code>
    /// Each result is downloaded once into CacheDir; the client deletes them on exit.
    /// </summary>
    public static class OralAssessmentAnalyzer
    {
        /// <summary>Colour of a word scored 80 or more.</summary>
        public const string GoodColor = "#2BB24C";
        /// <summary>Colour of a word scored 60 to 79.</summary>
        public const string FairColor = "#FF9900";
        /// <summary>Colour of a word scored under 60.</summary>
        public const string PoorColor = "#F5222D";
        /// <summary>Colour of the text that has no score (spaces, punctuation, words not read).</summary>
        public const string PlainColor = "#333333";

        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>Folder of the downloaded results, under the program's folder.</summary>
        public static string CacheDir
        {
            get { return Path.Combine(EnvironmentHelper.GetRootDir(), "OralAssessment"); }
        }

        /// <summary>
        /// The text cut into pieces in order, each scored word in its score's colour and the rest
        /// in PlainColor. Without a readable result the whole text is one plain piece.
        /// </summary>
        public static List<OralParagraph> GetParagraph(string evaluationResultUrl, string text)
        {
            text = text ?? "";
            var paragraphs = new List<OralParagraph>();
            int position = 0;
            foreach (var word in ReadWords(evaluationResultUrl))
            {
                // Words are looked for in order from the end of the last one; a word that is not
                // in the rest of the text is skipped.
                int index = word.Key.Length == 0 ? -1 : text.IndexOf(word.Key, position, StringComparison.OrdinalIgnoreCase);
                if (index < 0)
                {
                    continue;
                }
                Add(paragraphs, text.Substring(position, index - position), PlainColor);
                Add(paragraphs, text.Substring(index, word.Key.Length), ColorOf(word.Value));
                position = index + word.Key.Length;
            }
            Add(paragraphs, text.Substring(position), PlainColor);
            return paragraphs;
        }

        /// <summary>Deletes the downloaded results.</summary>
        public static void DeleteXMLFile()
        {
            if (Directory.Exists(CacheDir))
            {
                Directory.Delete(CacheDir, true);
            }
        }

        private static string ColorOf(double score)
        {
            if (score >= 80)
            {
                return GoodColor;
            }
            return score >= 60 ? FairColor : PoorColor;
        }

        private static void Add(List<OralParagraph> paragraphs, string content, string color)
        {
            if (content.Length > 0)
            {
                paragraphs.Add(new OralParagraph { Content = content, Color = color });
            }
        }

        /// <summary>The result's words and scores; none when there is no result or it can't be read.</summary>
        private static List<KeyValuePair<string, double>> ReadWords(string evaluationResultUrl)
        {
            if (string.IsNullOrEmpty(evaluationResultUrl))
            {
                return new List<KeyValuePair<string, double>>();
            }
            try
            {
                var document = XDocument.Load(Download(evaluationResultUrl));
                return document.Descendants("word")
                    .Select(w => new KeyValuePair<string, double>((string)w.Attribute("content") ?? "", (double?)w.Attribute("score") ?? 0))
                    .ToList();
            }
            catch (Exception ex)
            {
                LogHelper.Error($"口语评测结果读取失败 {evaluationResultUrl} {ex.Message}");
                return new List<KeyValuePair<string, double>>();
            }
        }

        /// <summary>The cached file of the result, downloaded first if it isn't there yet.</summary>
        private static string Download(string url)
        {
            Directory.CreateDirectory(CacheDir);
            string path = Path.Combine(CacheDir, MD5Encrypt.Encrypt(url) + ".xml");
            if (!File.Exists(path))
            {
                var uri = new Uri(url);
                byte[] data = uri.IsFile ? File.ReadAllBytes(uri.LocalPath) : client.GetByteArrayAsync(uri).GetAwaiter().GetResult();
                File.WriteAllBytes(path, data);
            }
            return path;
        }
    }
}

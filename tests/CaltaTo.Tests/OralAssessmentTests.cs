/*
 * Checks how oral results colour text. A word-score XML is fetched from a local HttpListener, and
 * each word in the text is matched case-insensitively to a coloured piece. Text between the words
 * stays plain. The fetched result is cached on disk until DeleteXMLFile removes the cache
 * directory.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using static CaltaTo.BLL.OralAssessmentAnalyzer;

namespace CaltaTo.Tests
{
    /// <summary>The oral result colouring that the exam dialog shows, from a result served over HTTP.</summary>
    public class OralAssessmentTests
    {
        [Fact]
        public async Task TextIsColouredByTheServedScoresAndTheResultIsCached()
        {
            // Listens on a free loopback port and answers exactly one request. GetContext blocks,
            // so it runs on a worker task.
            int port = TestBackend.FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var serving = Task.Run(() =>
            {
                var context = listener.GetContext();
                var body = Encoding.UTF8.GetBytes("<result><word content=\"good\" score=\"92\"/><word content=\"morning\" score=\"70\"/><word content=\"Tom\" score=\"30\"/></result>");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            string url = $"http://127.0.0.1:{port}/result.xml";
            // Clears any earlier cache so that the first read must go to the server.
            DeleteXMLFile();

            // "good" in the result matches "Good" in the text. The scores 92, 70 and 30 map to
            // Good, Fair and Poor, and the space, ", " and "!" in between become plain pieces.
            var paragraphs = GetParagraph(url, "Good morning, Tom!");
            await serving;
            listener.Stop();

            Assert.Equal(new[] { "Good", " ", "morning", ", ", "Tom", "!" }, paragraphs.Select(p => p.Content));
            Assert.Equal(new[] { GoodColor, PlainColor, FairColor, PlainColor, PoorColor, PlainColor }, paragraphs.Select(p => p.Color));
            // The server is gone: the second reading comes from the cache, until it is deleted.
            Assert.Equal(6, GetParagraph(url, "Good morning, Tom!").Count);
            // After the cache is deleted, its directory must be gone as well.
            DeleteXMLFile();
            Assert.False(Directory.Exists(CacheDir));
        }

        [Fact]
        public void WithoutAResultTheTextIsOnePlainPiece()
        {
            // An empty URL gives no scores, so the whole text comes back as a single plain piece.
            var paragraph = Assert.Single(GetParagraph("", "Good morning"));
            Assert.Equal(("Good morning", PlainColor), (paragraph.Content, paragraph.Color));
        }
    }
}

using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using CaltaTo.BLL;
using Xunit;

namespace CaltaTo.Tests
{
    /// <summary>The oral result colouring that the exam dialog shows, from a result served over HTTP.</summary>
    public class OralAssessmentTests
    {
        [Fact]
        public async Task TextIsColouredByTheServedScoresAndTheResultIsCached()
        {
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
            OralAssessmentAnalyzer.DeleteXMLFile();

            var paragraphs = OralAssessmentAnalyzer.GetParagraph(url, "Good morning, Tom!");
            await serving;
            listener.Stop();

            Assert.Equal(new[] { "Good", " ", "morning", ", ", "Tom", "!" }, paragraphs.Select(p => p.Content));
            Assert.Equal(new[] { OralAssessmentAnalyzer.GoodColor, OralAssessmentAnalyzer.PlainColor, OralAssessmentAnalyzer.FairColor, OralAssessmentAnalyzer.PlainColor, OralAssessmentAnalyzer.PoorColor, OralAssessmentAnalyzer.PlainColor }, paragraphs.Select(p => p.Color));
            // The server is gone: the second reading comes from the cache, until it is deleted.
            Assert.Equal(6, OralAssessmentAnalyzer.GetParagraph(url, "Good morning, Tom!").Count);
            OralAssessmentAnalyzer.DeleteXMLFile();
            Assert.False(Directory.Exists(OralAssessmentAnalyzer.CacheDir));
        }

        [Fact]
        public void WithoutAResultTheTextIsOnePlainPiece()
        {
            var paragraph = Assert.Single(OralAssessmentAnalyzer.GetParagraph("", "Good morning"));
            Assert.Equal("Good morning", paragraph.Content);
            Assert.Equal(OralAssessmentAnalyzer.PlainColor, paragraph.Color);
        }
    }
}

using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CaltaTo.BLL;
using CaltaTo.Utils.Http;

namespace CaltaTo.Utils.Network
{
    /// <summary>Outcome of the reachability check: IsSucc, or Msg listing the addresses that failed.</summary>
    public class NetworkCheckResult
    {
        public bool IsSucc { get; set; }
        public string Msg { get; set; }
    }

    /// <summary>
    /// Checks that the service addresses the class needs answer: the backend and the
    /// user-action log that App chose for the current environment.
    /// </summary>
    public static class NetworkQualityHelper
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        public static async Task<NetworkCheckResult> CheckQuality()
        {
            var urls = new[] { RequestUrl.adress, UserActionManager.posturl };
            var checks = urls.Where(u => !string.IsNullOrEmpty(u)).Distinct().Select(async url => new { url, ok = await Answers(url) }).ToList();
            var results = await Task.WhenAll(checks);
            var failed = results.Where(r => !r.ok).Select(r => r.url).ToList();
            return new NetworkCheckResult { IsSucc = failed.Count == 0, Msg = string.Join("\n", failed) };
        }

        /// <summary>Any HTTP answer counts; no answer within the timeout does not.</summary>
        private static async Task<bool> Answers(string url)
        {
            try
            {
                using (var response = await client.GetAsync(url))
                {
                    return true;
                }
            }
            catch (HttpRequestException)
            {
                return false;
            }
            catch (TaskCanceledException)
            {
                return false;
            }
        }
    }
}

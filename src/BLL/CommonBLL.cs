using System;

namespace CaltaTo.BLL
{
    /// <summary>
    /// Shared helpers of the live room: level scales for the SDK's volume and round-trip figures,
    /// and the UI's handlers for a request refused because a question or a vote is still running.
    /// </summary>
    public class CommonBLL
    {
        private static readonly CommonBLL instance = new CommonBLL();

        public static CommonBLL GetInstance()
        {
            return instance;
        }

        /// <summary>Called with (serialNumber, message) when another question is being answered.</summary>
        public Action<string, string> StopTopicAnswerAction { get; set; }

        /// <summary>Called with (voteId, message) when a vote is running.</summary>
        public Action<string, string> StopVoteAction { get; set; }

        /// <summary>
        /// The SDK's volume (0–100) as a level 0–5: each level spans 20, so 1–20 gives 1 and 81–100
        /// gives 5. Text that is no number counts as silence.
        /// </summary>
        public int CalVoliceVolume(string volume)
        {
            if (!int.TryParse(volume, out int value) || value <= 0) return 0;
            return Math.Min(5, (value + 19) / 20);
        }

        /// <summary>
        /// The speed test's round trip in ms as a level 0 (best) to 5: up to 50, 100, 200, 300 and
        /// 500 ms give 0 to 4; slower, or no figure at all, gives 5.
        /// </summary>
        public int CalTestNetWorkNum(string rtt)
        {
            if (!int.TryParse(rtt, out int ms) || ms < 0) return 5;
            int[] limits = { 50, 100, 200, 300, 500 };
            int level = Array.FindIndex(limits, limit => ms <= limit);
            return level < 0 ? 5 : level;
        }
    }
}

using System;

namespace CaltaTo.Utils.Http
{
    /// <summary>
    /// The session every backend request carries (token, room and user) and the callback run when
    /// the backend answers that this session's authorisation has expired.
    /// </summary>
    public static class LiveHttpRequestUtil
    {
        public static string Token { get; private set; } = "";
        public static string RoomNo { get; private set; } = "";
        public static string UserId { get; private set; } = "";

        private static Action onAuthExpired;
        private static bool authExpired;

        /// <summary>
        /// Sets the session and the base address (RequestUrl.adress) the requests go to, and the
        /// callback for an expired authorisation. A new session may expire again.
        /// </summary>
        public static void UpdateGlobalInfo(string token, string roomNo, string userId, string baseUrl, Action onAuthExpired)
        {
            Token = token ?? "";
            RoomNo = roomNo ?? "";
            UserId = userId ?? "";
            RequestUrl.adress = baseUrl;
            LiveHttpRequestUtil.onAuthExpired = onAuthExpired;
            authExpired = false;
        }

        /// <summary>
        /// Called by the request layer when the backend answers the auth-expired code. The
        /// callback runs once per session, however many requests fail with it.
        /// </summary>
        public static void AuthExpired()
        {
            if (authExpired) return;
            authExpired = true;
            onAuthExpired?.Invoke();
        }
    }
}

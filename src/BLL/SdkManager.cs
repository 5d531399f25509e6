using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CaltaTo.BLL
{
    public static partial class SdkManager
    {
        /// <summary>
        /// The callback that InitTicSdk registers: MainViewModel.ListenerCallBack.
        /// </summary>
        private static Action<string> listener;

        /// <summary>
        /// Hands an SDK or whiteboard event to the listener as a flat JSON object of strings whose
        /// "Action" names the MainViewModel handler that takes it.
        /// </summary>
        internal static void RaiseEvent(string action, IDictionary<string, string> values = null)
        {
            var payload = values == null ? new Dictionary<string, string>() : new Dictionary<string, string>(values);
            payload["Action"] = action;
            listener?.Invoke(JsonConvert.SerializeObject(payload));
        }
    }
}

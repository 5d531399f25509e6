namespace CaltaTo.Utils
{
    public static class PipeInfo
    {
        /// <summary>
        /// The connection to the launcher, opened by App.InitLivingRoomClent.
        /// </summary>
        public static PipeClent LivingRoomClient;
    }
}

// Stand-in for the client's connection to the live-room server of the lecture backend, which
// can't be had here. It keeps the room's user list itself and answers the list requests from it.
using System.Collections.Generic;
using System.Linq;

namespace CaltaTo.Client
{
    /// <summary>A user of the live room.</summary>
    public class LectureLiveUser
    {
        public string userId { get; set; }
    }

    /// <summary>
    /// The live-room connection: the room's users and the requests for the online and the
    /// speaking users.
    /// </summary>
    public static class LectureLiveConnection
    {
        /// <summary>The users of the room as last known.</summary>
        public static List<LectureLiveUser> UserList { get; } = new List<LectureLiveUser>();

        /// <summary>The users online now.</summary>
        public static List<LectureLiveUser> GetOnlineUserList()
        {
            return UserList.ToList();
        }

        /// <summary>The users who may speak now: the stand-in mutes no one.</summary>
        public static List<LectureLiveUser> GetUserSpeakList()
        {
            return UserList.ToList();
        }
    }
}

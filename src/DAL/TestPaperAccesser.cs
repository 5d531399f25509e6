using System;
using System.Collections.Generic;
using System.Linq;
using CaltaTo.Model;

namespace CaltaTo.DAL
{
    /// <summary>
    /// The statistics page address of the test papers published in each room (table TestPaper).
    /// The callbacks are called only with the error text.
    /// </summary>
    public static class TestPaperAccesser
    {
        /// <summary>
        /// The address of the room's last published test paper, or null when it has none.
        /// </summary>
        public static string GetTestPaperInfo(int roomId)
        {
            return DataAccessManager.Query("SELECT Url FROM TestPaper WHERE RoomId = @RoomId ORDER BY Id DESC LIMIT 1",
                                           new Dictionary<string, object> { { "@RoomId", roomId } },
                                           reader => reader["Url"] as string).FirstOrDefault();
        }

        /// <summary>
        /// Saves a newly published test paper of the room with its address.
        /// </summary>
        public static void AddTestPaper(TestPaper paper, Action<string> err)
        {
            DataAccessManager.Run(transaction =>
            {
                using (var command = DataAccessManager.Command(transaction, "INSERT INTO TestPaper (RoomId, Url) VALUES (@RoomId, @Url)",
                                                               new Dictionary<string, object> { { "@RoomId", paper.RoomId }, { "@Url", paper.Url } }))
                {
                    return command.ExecuteNonQuery();
                }
            }, err);
        }

        /// <summary>
        /// Appends paper.Url (more query parameters, such as "&amp;time=90") to the address of the
        /// room's last test paper.
        /// </summary>
        public static void UpdateTestPaper(TestPaper paper, Action<string> err)
        {
            DataAccessManager.Run(transaction =>
            {
                using (var command = DataAccessManager.Command(transaction,
                                                               "UPDATE TestPaper SET Url = Url || @Url WHERE Id = (SELECT MAX(Id) FROM TestPaper WHERE RoomId = @RoomId)",
                                                               new Dictionary<string, object> { { "@RoomId", paper.RoomId }, { "@Url", paper.Url } }))
                {
                    return command.ExecuteNonQuery();
                }
            }, err);
        }
    }
}

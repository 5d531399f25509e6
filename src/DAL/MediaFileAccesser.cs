using System;
using System.Collections.Generic;
using CaltaTo.Model;
using Microsoft.Data.Sqlite;

namespace CaltaTo.DAL
{
    /// <summary>
    /// The local media files of each room's media list (table MediaFile). The list methods call
    /// their callback once: with an empty text on success, or with the error text.
    /// </summary>
    public static class MediaFileAccesser
    {
        private const string AddSql =
            "INSERT INTO MediaFile (RoomId, Name, Path, Extension, Type) VALUES (@RoomId, @Name, @Path, @Extension, @Type); " +
            "SELECT last_insert_rowid()";

        /// <summary>
        /// The room's media files, in the order they were added.
        /// </summary>
        public static IEnumerable<MediaFile> GetMediaFiles(int roomId)
        {
            return DataAccessManager.Query("SELECT * FROM MediaFile WHERE RoomId = @RoomId ORDER BY Id",
                                           new Dictionary<string, object> { { "@RoomId", roomId } }, Read);
        }

        /// <summary>
        /// Saves the files and gives each its new Id.
        /// </summary>
        public static void AddMediaList(List<MediaFile> files, Action<string> err)
        {
            DataAccessManager.Run(transaction =>
            {
                foreach (var file in files)
                {
                    var values = new Dictionary<string, object>
                    {
                        { "@RoomId", file.RoomId },
                        { "@Name", file.Name },
                        { "@Path", file.Path },
                        { "@Extension", file.Extension },
                        { "@Type", file.Type }
                    };
                    using (var command = DataAccessManager.Command(transaction, AddSql, values))
                    {
                        file.Id = Convert.ToInt64(command.ExecuteScalar());
                    }
                }
                return files.Count;
            }, err, true);
        }

        /// <summary>
        /// Removes the files (by Id) and returns the number removed.
        /// </summary>
        public static int RemoveMediaList(List<MediaFile> files, Action<string> err)
        {
            return DataAccessManager.Run(transaction =>
            {
                int count = 0;
                foreach (var file in files)
                {
                    using (var command = DataAccessManager.Command(transaction, "DELETE FROM MediaFile WHERE Id = @Id", new Dictionary<string, object> { { "@Id", file.Id } }))
                    {
                        count += command.ExecuteNonQuery();
                    }
                }
                return count;
            }, err, true);
        }

        private static MediaFile Read(SqliteDataReader reader)
        {
            return new MediaFile
            {
                Id = Convert.ToInt64(reader["Id"]),
                RoomId = Convert.ToInt32(reader["RoomId"]),
                Name = reader["Name"] as string,
                Path = reader["Path"] as string,
                Extension = reader["Extension"] as string,
                Type = Convert.ToInt64(reader["Type"])
            };
        }
    }
}

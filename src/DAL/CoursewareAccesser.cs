using System;
using System.Collections.Generic;
using CaltaTo.Model;
using Microsoft.Data.Sqlite;

namespace CaltaTo.DAL
{
    /// <summary>
    /// The cached courseware list of each room (table Courseware; a row is one courseware id in one
    /// room). The list methods call their callback once with an empty text on success; the others
    /// call it only with the error text.
    /// </summary>
    public static class CoursewareAccesser
    {
        private const string SaveSql =
            "INSERT OR REPLACE INTO Courseware (id, roomID, fileId, descript, type, url, h5Url, previewUrl, extraData, resolution, maxPage, createTime, isLoaded, isActive, isDisplay) " +
            "VALUES (@id, @roomID, @fileId, @descript, @type, @url, @h5Url, @previewUrl, @extraData, @resolution, @maxPage, @createTime, @isLoaded, @isActive, @isDisplay)";

        private const string RemoveSql = "DELETE FROM Courseware WHERE id = @id AND roomID = @roomID";

        /// <summary>
        /// The cached coursewares that match the filter's id, roomID and fileId when set, and are
        /// loaded or displayed when the filter's isLoaded or isDisplay is true.
        /// </summary>
        public static List<Courseware> GetCoursewareFiles(Courseware filter)
        {
            var conditions = new List<string>();
            var values = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(filter.id))
            {
                conditions.Add("id = @id");
                values["@id"] = filter.id;
            }
            if (filter.roomID != 0)
            {
                conditions.Add("roomID = @roomID");
                values["@roomID"] = filter.roomID;
            }
            if (!string.IsNullOrEmpty(filter.fileId))
            {
                conditions.Add("fileId = @fileId");
                values["@fileId"] = filter.fileId;
            }
            if (filter.isLoaded)
            {
                conditions.Add("isLoaded = 1");
            }
            if (filter.isDisplay)
            {
                conditions.Add("isDisplay = 1");
            }
            string sql = "SELECT * FROM Courseware";
            if (conditions.Count > 0)
            {
                sql += " WHERE " + string.Join(" AND ", conditions);
            }
            return DataAccessManager.Query(sql + " ORDER BY rowid", values, Read);
        }

        /// <summary>
        /// Saves the coursewares (a cached one with the same id and room is replaced).
        /// </summary>
        public static void AddCoursewareList(List<Courseware> coursewares, Action<string> err)
        {
            DataAccessManager.Run(transaction => Save(transaction, coursewares), err, true);
        }

        /// <summary>
        /// Saves one courseware with all its fields and flags.
        /// </summary>
        public static void SetCourseware(Courseware courseware, Action<string> err)
        {
            DataAccessManager.Run(transaction => Save(transaction, new List<Courseware> { courseware }), err);
        }

        /// <summary>
        /// Stores the courseware's whiteboard file id on its cached row.
        /// </summary>
        public static void SetCoursewareId(Courseware courseware, Action<string> err)
        {
            DataAccessManager.Run(transaction =>
            {
                using (var command = DataAccessManager.Command(transaction, "UPDATE Courseware SET fileId = @fileId WHERE id = @id AND roomID = @roomID",
                                                               new Dictionary<string, object> { { "@fileId", courseware.fileId }, { "@id", courseware.id }, { "@roomID", courseware.roomID } }))
                {
                    return command.ExecuteNonQuery();
                }
            }, err);
        }

        /// <summary>
        /// Shows or hides the coursewares of a whiteboard file.
        /// </summary>
        public static void SetIsDisplay(string fileId, bool isDisplay, Action<string> err)
        {
            SetFlag("isDisplay", fileId, isDisplay, err);
        }

        /// <summary>
        /// Marks the coursewares of a whiteboard file as loaded on the whiteboard, or not.
        /// </summary>
        public static void SetIsLoad(string fileId, bool isLoaded, Action<string> err)
        {
            SetFlag("isLoaded", fileId, isLoaded, err);
        }

        /// <summary>
        /// Removes the coursewares from the cache.
        /// </summary>
        public static void RemoveCourseware(List<Courseware> coursewares, Action<string> err)
        {
            DataAccessManager.Run(transaction => Remove(transaction, coursewares), err, true);
        }

        /// <summary>
        /// Removes one courseware from the cache and returns the number of rows removed.
        /// </summary>
        public static int RemoveCourseware(Courseware courseware, Action<string> err)
        {
            return DataAccessManager.Run(transaction => Remove(transaction, new List<Courseware> { courseware }), err);
        }

        private static int Save(SqliteTransaction transaction, List<Courseware> coursewares)
        {
            int count = 0;
            foreach (var item in coursewares)
            {
                var values = new Dictionary<string, object>
                {
                    { "@id", item.id },
                    { "@roomID", item.roomID },
                    { "@fileId", item.fileId },
                    { "@descript", item.descript },
                    { "@type", item.type },
                    { "@url", item.url },
                    { "@h5Url", item.h5Url },
                    { "@previewUrl", item.previewUrl },
                    { "@extraData", item.extraData },
                    { "@resolution", item.resolution },
                    { "@maxPage", item.maxPage },
                    { "@createTime", item.createTime },
                    { "@isLoaded", item.isLoaded },
                    { "@isActive", item.isActive },
                    { "@isDisplay", item.isDisplay }
                };
                using (var command = DataAccessManager.Command(transaction, SaveSql, values))
                {
                    count += command.ExecuteNonQuery();
                }
            }
            return count;
        }

        private static int Remove(SqliteTransaction transaction, List<Courseware> coursewares)
        {
            int count = 0;
            foreach (var item in coursewares)
            {
                using (var command = DataAccessManager.Command(transaction, RemoveSql, new Dictionary<string, object> { { "@id", item.id }, { "@roomID", item.roomID } }))
                {
                    count += command.ExecuteNonQuery();
                }
            }
            return count;
        }

        private static void SetFlag(string column, string fileId, bool value, Action<string> err)
        {
            DataAccessManager.Run(transaction =>
            {
                using (var command = DataAccessManager.Command(transaction, "UPDATE Courseware SET " + column + " = @value WHERE fileId = @fileId",
                                                               new Dictionary<string, object> { { "@value", value }, { "@fileId", fileId } }))
                {
                    return command.ExecuteNonQuery();
                }
            }, err);
        }

        private static Courseware Read(SqliteDataReader reader)
        {
            return new Courseware
            {
                id = reader["id"] as string,
                roomID = Convert.ToInt32(reader["roomID"]),
                fileId = reader["fileId"] as string,
                descript = reader["descript"] as string,
                type = Convert.ToInt32(reader["type"]),
                url = reader["url"] as string,
                h5Url = reader["h5Url"] as string,
                previewUrl = reader["previewUrl"] as string,
                extraData = reader["extraData"] as string,
                resolution = reader["resolution"] as string,
                maxPage = Convert.ToInt32(reader["maxPage"]),
                createTime = Convert.ToInt64(reader["createTime"]),
                isLoaded = Convert.ToBoolean(reader["isLoaded"]),
                isActive = Convert.ToBoolean(reader["isActive"]),
                isDisplay = Convert.ToBoolean(reader["isDisplay"])
            };
        }
    }
}

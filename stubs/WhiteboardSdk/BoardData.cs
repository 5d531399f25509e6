// Stand-in for the interactive whiteboard SDK: the boards and files it keeps.
using System.Collections.Generic;

namespace WhiteboardSdk
{
    public class BoardFile
    {
        public BoardFile(string id, string downloadUrl)
        {
            Id = id;
            DownloadUrl = downloadUrl;
        }

        public string Id { get; }
        public string DownloadUrl { get; }
        /// <summary>The file's pages in order.</summary>
        public List<string> BoardIds { get; } = new List<string>();
    }

    public class Board
    {
        public Board(string id, string fileId, long created)
        {
            Id = id;
            FileId = fileId;
            Created = created;
        }

        public string Id { get; }
        public string FileId { get; }
        /// <summary>Unix seconds at which the board was made.</summary>
        public long Created { get; }
        /// <summary>Animation steps of the page: a transcoded page has one.</summary>
        public int TotalSteps { get; } = 1;
        public int CurrentStep { get; internal set; }
    }
}

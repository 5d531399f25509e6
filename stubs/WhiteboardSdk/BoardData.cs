// Stand-in for the interactive whiteboard SDK: the boards, files and drawn strokes it keeps.
using System.Collections.Generic;

namespace WhiteboardSdk
{
    public class BoardFile
    {
        public BoardFile(string id, string title, string downloadUrl, string resolution)
        {
            Id = id;
            Title = title;
            DownloadUrl = downloadUrl;
            Resolution = resolution;
        }

        public string Id { get; }
        public string Title { get; }
        public string DownloadUrl { get; }
        public string Resolution { get; }
        /// <summary>The file's pages in order.</summary>
        public List<string> BoardIds { get; } = new List<string>();
    }

    public class Board
    {
        public Board(string id, string fileId, long created, string backgroundUrl)
        {
            Id = id;
            FileId = fileId;
            Created = created;
            BackgroundUrl = backgroundUrl;
        }

        public string Id { get; }
        public string FileId { get; }
        /// <summary>Unix seconds at which the board was made.</summary>
        public long Created { get; }
        public string BackgroundUrl { get; internal set; }
        /// <summary>Animation steps of the page: a transcoded page has one.</summary>
        public int TotalSteps { get; } = 1;
        public int CurrentStep { get; internal set; }
        public List<Stroke> Strokes { get; } = new List<Stroke>();
        internal Stack<Edit> UndoStack { get; } = new Stack<Edit>();
        internal Stack<Edit> RedoStack { get; } = new Stack<Edit>();
    }

    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }
    }

    /// <summary>One drawn item: a line, shape or text, with the tool, colour and width it was drawn with.</summary>
    public class Stroke
    {
        public Stroke(int tool, int color, int width, Point[] points)
        {
            Tool = tool;
            Color = color;
            Width = width;
            Points = points;
        }

        public int Tool { get; }
        public int Color { get; }
        public int Width { get; }
        public Point[] Points { get; }
        public bool Selected { get; internal set; }
    }

    /// <summary>One undoable action: the strokes it added and the ones it removed.</summary>
    internal class Edit
    {
        public Edit(List<Stroke> added, List<Stroke> removed)
        {
            Added = added;
            Removed = removed;
        }

        public List<Stroke> Added { get; }
        public List<Stroke> Removed { get; }
    }
}

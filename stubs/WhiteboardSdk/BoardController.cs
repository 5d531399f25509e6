// Stand-in for the interactive whiteboard SDK, a native board renderer that can't be had here.
// It draws nothing on screen. It keeps the boards, the files and their pages, the current page,
// the zoom, the tool, the colours and widths, the drawn actions with their undo and redo history
// and the animation steps, answers from them, and reports each change through Callback under
// the SDK's event names ("GotoBoard", "AddTranscodeFile", "StatusChanged", ...), on a worker
// thread and in order, as the SDK reports to its host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WhiteboardSdk
{
    public class BoardController
    {
        /// <summary>The file that holds the plain boards; its first board has the same id.</summary>
        public const string DefaultFile = "#DEFAULT";
        public const int MinScale = 100;
        public const int MaxScale = 300;
        /// <summary>Tools that keep what is drawn (pen, shapes, arrows, dotted line), by id.</summary>
        private static readonly int[] DrawingTools = { 1, 4, 5, 6, 9, 10, 11, 14 };
        private const int EraserTool = 2;
        private const int TextTool = 8;
        private const int RectSelectTool = 13;

        private readonly object sync = new object();
        private readonly List<BoardFile> files = new List<BoardFile>();
        private readonly Dictionary<string, Board> boards = new Dictionary<string, Board>();
        private Task events = Task.CompletedTask;
        private int boardCounter;
        private int scale = MinScale;

        public BoardController()
        {
            files.Add(new BoardFile(DefaultFile, "", "", ""));
            AddBoardTo(files[0], DefaultFile, "");
            CurrentBoard = DefaultFile;
        }

        /// <summary>Receives every event: its name and its values.</summary>
        public Action<string, IDictionary<string, string>> Callback { get; set; }

        public int WindowHandle { get; private set; }
        public bool Visible { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int ToolType { get; set; }
        public bool DrawEnable { get; set; }
        public int BrushWidth { get; set; }
        public int BrushColor { get; set; }
        public int TextColor { get; set; }
        public int TextSize { get; set; }
        public string CurrentBoard { get; private set; }

        /// <summary>The zoom in percent, kept within MinScale..MaxScale.</summary>
        public int Scale
        {
            get { return scale; }
            set { scale = Math.Min(MaxScale, Math.Max(MinScale, value)); }
        }

        public string CurrentFile
        {
            get { lock (sync) { return boards[CurrentBoard].FileId; } }
        }

        public IReadOnlyList<BoardFile> Files
        {
            get { lock (sync) { return files.ToList(); } }
        }

        /// <summary>Every board, file by file, in page order.</summary>
        public IReadOnlyList<Board> Boards
        {
            get { lock (sync) { return files.SelectMany(f => f.BoardIds).Select(id => boards[id]).ToList(); } }
        }

        public Board GetBoard(string boardId)
        {
            lock (sync)
            {
                Board board;
                return boardId != null && boards.TryGetValue(boardId, out board) ? board : null;
            }
        }

        /// <summary>Binds the board to its window; the stored boards are then ready.</summary>
        public void Init(int hwnd)
        {
            WindowHandle = hwnd;
            Raise("Init");
            Raise("HistroyDataSyncCompleted");
        }

        public void Show(int hwnd)
        {
            WindowHandle = hwnd;
            Visible = true;
        }

        public void SetWindowRect(int width, int height, int left, int top)
        {
            Width = width;
            Height = height;
            Left = left;
            Top = top;
        }

        /// <summary>Adds a plain board with an optional web-page background; returns its id.</summary>
        public string AddBoard(string backgroundUrl)
        {
            string id;
            lock (sync)
            {
                boardCounter++;
                id = AddBoardTo(files[0], boardCounter + "_" + DefaultFile, backgroundUrl).Id;
            }
            Raise("AddBoard", "boardId", id);
            return id;
        }

        /// <summary>Removes a board; the default board stays. Leaving the current board goes to the default one.</summary>
        public bool DeleteBoard(string boardId)
        {
            lock (sync)
            {
                Board board = GetBoard(boardId);
                if (board == null || boardId == DefaultFile)
                {
                    return false;
                }
                boards.Remove(boardId);
                files.First(f => f.Id == board.FileId).BoardIds.Remove(boardId);
                if (CurrentBoard == boardId)
                {
                    GoTo(DefaultFile, true);
                }
                return true;
            }
        }

        /// <summary>Goes to a board; resetStep 1 starts its animation from the first step.</summary>
        public bool GotoBoard(string boardId, int resetStep)
        {
            lock (sync)
            {
                if (GetBoard(boardId) == null)
                {
                    Raise("Warning", "code", "1", "msg", "board not found: " + boardId);
                    return false;
                }
                GoTo(boardId, resetStep == 1);
                return true;
            }
        }

        /// <summary>Adds a transcoded document: one board per page. Returns the file id.</summary>
        public string AddTranscodeFile(string url, string title, string resolution, int pages)
        {
            var file = new BoardFile("file" + Guid.NewGuid().ToString("N").Substring(0, 12), title, url, resolution);
            lock (sync)
            {
                files.Add(file);
                for (int i = 1; i <= pages; i++)
                {
                    AddBoardTo(file, i + "_" + file.Id, "");
                }
            }
            Raise("AddTranscodeFile", "fileId", file.Id);
            return file.Id;
        }

        public IReadOnlyList<string> GetFileBoards(string fileId)
        {
            lock (sync)
            {
                var file = files.FirstOrDefault(f => f.Id == fileId);
                return file == null ? new List<string>() : file.BoardIds.ToList();
            }
        }

        /// <summary>Shows a page of a file; step -1 keeps the page's step, another value goes to that step.</summary>
        public bool SwitchFile(string fileId, string boardId, int step)
        {
            lock (sync)
            {
                Board board = GetBoard(boardId);
                if (board == null || board.FileId != fileId)
                {
                    Raise("Warning", "code", "2", "msg", "page " + boardId + " not in file " + fileId);
                    return false;
                }
                if (step >= 0)
                {
                    board.CurrentStep = Math.Min(step, board.TotalSteps - 1);
                }
                Raise("SwitchFile", "fileId", fileId);
                GoTo(boardId, false);
                return true;
            }
        }

        /// <summary>Removes a file and its pages; the default file stays.</summary>
        public bool DeleteFile(string fileId)
        {
            lock (sync)
            {
                var file = files.FirstOrDefault(f => f.Id == fileId);
                if (file == null || fileId == DefaultFile)
                {
                    return false;
                }
                files.Remove(file);
                file.BoardIds.ForEach(id => boards.Remove(id));
                if (!boards.ContainsKey(CurrentBoard))
                {
                    GoTo(DefaultFile, true);
                }
                return true;
            }
        }

        /// <summary>The 1-based place of a page within its file, 0 for an unknown board.</summary>
        public int GetBoardIndex(string boardId)
        {
            lock (sync)
            {
                Board board = GetBoard(boardId);
                return board == null ? 0 : files.First(f => f.Id == board.FileId).BoardIds.IndexOf(boardId) + 1;
            }
        }

        public void SetBackground(string url)
        {
            lock (sync)
            {
                boards[CurrentBoard].BackgroundUrl = url;
            }
        }

        /// <summary>Next animation step; past the last step of a page it goes to the next page of the file.</summary>
        public void NextStep()
        {
            Step(1);
        }

        /// <summary>Previous animation step; before the first step it goes to the last step of the previous page.</summary>
        public void PrevStep()
        {
            Step(-1);
        }

        /// <summary>
        /// The teacher's pointer gesture on the board, as the renderer would report it: it draws with
        /// the current tool, erases with the eraser, or selects with the rectangle-select tool.
        /// Returns false when drawing is off or the tool keeps nothing.
        /// </summary>
        public bool Draw(params Point[] points)
        {
            lock (sync)
            {
                if (!DrawEnable || points.Length == 0)
                {
                    return false;
                }
                Board board = boards[CurrentBoard];
                if (ToolType == RectSelectTool)
                {
                    double x1 = points.Min(p => p.X), x2 = points.Max(p => p.X), y1 = points.Min(p => p.Y), y2 = points.Max(p => p.Y);
                    board.Strokes.ForEach(s => s.Selected = s.Points.All(p => p.X >= x1 && p.X <= x2 && p.Y >= y1 && p.Y <= y2));
                    Raise("RectSelected");
                    return true;
                }
                if (ToolType == EraserTool)
                {
                    var hit = board.Strokes.Where(s => s.Points.Any(p => points.Any(q => Math.Abs(p.X - q.X) <= BrushWidth / 2.0 && Math.Abs(p.Y - q.Y) <= BrushWidth / 2.0))).ToList();
                    return hit.Count > 0 && Apply(board, new Edit(new List<Stroke>(), hit));
                }
                if (ToolType == TextTool)
                {
                    return Apply(board, new Edit(new List<Stroke> { new Stroke(ToolType, TextColor, TextSize, points) }, new List<Stroke>()));
                }
                if (DrawingTools.Contains(ToolType))
                {
                    return Apply(board, new Edit(new List<Stroke> { new Stroke(ToolType, BrushColor, BrushWidth, points) }, new List<Stroke>()));
                }
                return false;
            }
        }

        public void Undo()
        {
            Replay(true);
        }

        public void Redo()
        {
            Replay(false);
        }

        /// <summary>Clears the current page's drawings (only the selected ones if selectedOnly), and its background if asked; undoable.</summary>
        public void Clear(bool clearBackground, bool selectedOnly)
        {
            lock (sync)
            {
                Board board = boards[CurrentBoard];
                if (clearBackground)
                {
                    board.BackgroundUrl = "";
                }
                var removed = board.Strokes.Where(s => !selectedOnly || s.Selected).ToList();
                if (removed.Count > 0)
                {
                    Apply(board, new Edit(new List<Stroke>(), removed));
                }
            }
        }

        /// <summary>Drops every drawing and all undo/redo history on every board.</summary>
        public void Reset()
        {
            lock (sync)
            {
                foreach (Board board in boards.Values)
                {
                    board.Strokes.Clear();
                    board.UndoStack.Clear();
                    board.RedoStack.Clear();
                }
                RaiseHistory(boards[CurrentBoard]);
            }
        }

        private Board AddBoardTo(BoardFile file, string id, string backgroundUrl)
        {
            var board = new Board(id, file.Id, DateTimeOffset.UtcNow.ToUnixTimeSeconds(), backgroundUrl);
            boards[id] = board;
            file.BoardIds.Add(id);
            return board;
        }

        private bool Apply(Board board, Edit edit)
        {
            board.Strokes.RemoveAll(s => edit.Removed.Contains(s));
            board.Strokes.AddRange(edit.Added);
            board.UndoStack.Push(edit);
            board.RedoStack.Clear();
            RaiseHistory(board);
            return true;
        }

        /// <summary>Takes back the last action (undo) or does the last one taken back again (redo).</summary>
        private void Replay(bool undo)
        {
            lock (sync)
            {
                Board board = boards[CurrentBoard];
                Stack<Edit> from = undo ? board.UndoStack : board.RedoStack;
                if (from.Count > 0)
                {
                    Edit edit = from.Pop();
                    List<Stroke> remove = undo ? edit.Added : edit.Removed, add = undo ? edit.Removed : edit.Added;
                    board.Strokes.RemoveAll(s => remove.Contains(s));
                    board.Strokes.AddRange(add);
                    (undo ? board.RedoStack : board.UndoStack).Push(edit);
                    RaiseHistory(board);
                }
            }
        }

        private void Step(int delta)
        {
            lock (sync)
            {
                Board board = boards[CurrentBoard];
                int step = board.CurrentStep + delta;
                if (step >= 0 && step < board.TotalSteps)
                {
                    board.CurrentStep = step;
                    RaiseStep(board);
                    return;
                }
                List<string> pages = files.First(f => f.Id == board.FileId).BoardIds;
                int index = pages.IndexOf(board.Id) + delta;
                if (board.FileId != DefaultFile && index >= 0 && index < pages.Count)
                {
                    Board next = boards[pages[index]];
                    next.CurrentStep = delta > 0 ? 0 : next.TotalSteps - 1;
                    GoTo(next.Id, false);
                }
            }
        }

        private void GoTo(string boardId, bool resetStep)
        {
            Board board = boards[boardId];
            CurrentBoard = boardId;
            if (resetStep)
            {
                board.CurrentStep = 0;
            }
            Raise("GotoBoard", "boardId", boardId, "fileId", board.FileId);
            if (board.FileId != DefaultFile)
            {
                RaiseStep(board);
            }
            RaiseHistory(board);
        }

        private void RaiseStep(Board board)
        {
            Raise("GotoStep", "currentStep", board.CurrentStep.ToString(), "totalStep", board.TotalSteps.ToString());
        }

        private void RaiseHistory(Board board)
        {
            Raise("StatusChanged", "type", "CanUndo", "avaliable", (board.UndoStack.Count > 0).ToString().ToLowerInvariant());
            Raise("StatusChanged", "type", "CanRedo", "avaliable", (board.RedoStack.Count > 0).ToString().ToLowerInvariant());
        }

        private void Raise(string name, params string[] pairs)
        {
            var values = new Dictionary<string, string>();
            for (int i = 0; i + 1 < pairs.Length; i += 2)
            {
                values[pairs[i]] = pairs[i + 1];
            }
            lock (sync)
            {
                events = events.ContinueWith(_ => Callback?.Invoke(name, values), TaskScheduler.Default);
            }
        }
    }
}

// Stand-in for the interactive whiteboard SDK, a native board renderer that can't be had here.
// It draws nothing on screen, so nothing is drawn that could be undone. It keeps the boards, the
// files and their pages, the current page, the zoom and the animation steps, answers from them,
// and reports each change through Callback under the SDK's event names ("GotoBoard",
// "AddTranscodeFile", "StatusChanged", ...), on a worker thread and in order, as the SDK reports
// to its host. As the SDK syncs a classroom's boards, it keeps each room's files, boards, current
// page and board counter in a file, <room>.json in the CALTATO_BOARD_DIR folder or CaltaTo.Board
// under the temp folder: Init loads them, each change saves them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace WhiteboardSdk
{
    public class BoardController
    {
        /// <summary>The file that holds the plain boards; its first board has the same id.</summary>
        public const string DefaultFile = "#DEFAULT";
        public const int MinScale = 100;
        public const int MaxScale = 300;

        private readonly object sync = new object();
        private readonly List<BoardFile> files = new List<BoardFile>();
        private readonly Dictionary<string, Board> boards = new Dictionary<string, Board>();
        private Task events = Task.CompletedTask;
        private int boardCounter;
        private int scale = MinScale;
        private string roomFile;

        public BoardController()
        {
            files.Add(new BoardFile(DefaultFile, ""));
            AddBoardTo(files[0], DefaultFile);
            CurrentBoard = DefaultFile;
        }

        /// <summary>Receives every event: its name and its values.</summary>
        public Action<string, IDictionary<string, string>> Callback { get; set; }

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

        /// <summary>The folder of the rooms' board files from the setting, or the default one in the temp folder.</summary>
        private static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("CALTATO_BOARD_DIR");
                return string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "CaltaTo.Board") : folder;
            }
        }

        /// <summary>
        /// Binds the board to its window and to the classroom roomId: the room's files, boards and
        /// current page as last kept are synced back, then HistroyDataSyncCompleted says they are ready.
        /// </summary>
        public void Init(int hwnd, string roomId)
        {
            lock (sync)
            {
                roomFile = Path.Combine(Folder, roomId + ".json");
                if (File.Exists(roomFile))
                {
                    Load(JsonSerializer.Deserialize<KeptRoom>(File.ReadAllText(roomFile)));
                }
            }
            Raise("Init");
            Raise("HistroyDataSyncCompleted");
        }

        public void Show(int hwnd)
        {
        }

        public void SetWindowRect(int width, int height, int left, int top)
        {
        }

        /// <summary>Adds a plain board with an optional web-page background; returns its id.</summary>
        public string AddBoard(string backgroundUrl)
        {
            string id;
            lock (sync)
            {
                boardCounter++;
                id = AddBoardTo(files[0], boardCounter + "_" + DefaultFile).Id;
                Save();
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
                Save();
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
            var file = new BoardFile("file" + Guid.NewGuid().ToString("N").Substring(0, 12), url);
            lock (sync)
            {
                files.Add(file);
                for (int i = 1; i <= pages; i++)
                {
                    AddBoardTo(file, i + "_" + file.Id);
                }
                Save();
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
                Save();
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

        public void Undo()
        {
        }

        public void Redo()
        {
        }

        /// <summary>Nothing is drawn, so there is nothing to clear, neither drawings nor background.</summary>
        public void Clear(bool clearBackground, bool selectedOnly)
        {
        }

        /// <summary>Nothing is drawn, so it only reports that there is nothing to undo or redo.</summary>
        public void Reset()
        {
            lock (sync)
            {
                RaiseHistory();
            }
        }

        private Board AddBoardTo(BoardFile file, string id)
        {
            var board = new Board(id, file.Id, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            boards[id] = board;
            file.BoardIds.Add(id);
            return board;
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
            Save();
            Raise("GotoBoard", "boardId", boardId, "fileId", board.FileId);
            if (board.FileId != DefaultFile)
            {
                RaiseStep(board);
            }
            RaiseHistory();
        }

        /// <summary>Writes what is kept to the room's file, once Init has named the room.</summary>
        private void Save()
        {
            if (roomFile == null)
            {
                return;
            }
            var kept = new KeptRoom
            {
                Files = files.Select(f => new KeptFile { Id = f.Id, DownloadUrl = f.DownloadUrl, Boards = f.BoardIds.Select(id => boards[id]).ToList() }).ToList(),
                CurrentBoard = CurrentBoard,
                BoardCounter = boardCounter
            };
            Directory.CreateDirectory(Path.GetDirectoryName(roomFile));
            File.WriteAllText(roomFile, JsonSerializer.Serialize(kept));
        }

        private void Load(KeptRoom kept)
        {
            files.Clear();
            boards.Clear();
            foreach (KeptFile keptFile in kept.Files)
            {
                var file = new BoardFile(keptFile.Id, keptFile.DownloadUrl);
                files.Add(file);
                foreach (Board board in keptFile.Boards)
                {
                    boards[board.Id] = board;
                    file.BoardIds.Add(board.Id);
                }
            }
            CurrentBoard = kept.CurrentBoard;
            boardCounter = kept.BoardCounter;
        }

        /// <summary>A room's board state as its file keeps it: the files with their pages in order.</summary>
        private class KeptRoom
        {
            public List<KeptFile> Files { get; set; }
            public string CurrentBoard { get; set; }
            public int BoardCounter { get; set; }
        }

        private class KeptFile
        {
            public string Id { get; set; }
            public string DownloadUrl { get; set; }
            public List<Board> Boards { get; set; }
        }

        private void RaiseStep(Board board)
        {
            Raise("GotoStep", "currentStep", board.CurrentStep.ToString(), "totalStep", board.TotalSteps.ToString());
        }

        /// <summary>Nothing drawn means nothing to undo or redo.</summary>
        private void RaiseHistory()
        {
            Raise("StatusChanged", "type", "CanUndo", "avaliable", "false");
            Raise("StatusChanged", "type", "CanRedo", "avaliable", "false");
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

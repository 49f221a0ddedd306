// Stand-in for Unity Leaderboards (scores, ranked pages, entries): a plain local stand-in for the online leaderboard service, kept in a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Leaderboards.Models;

namespace Unity.Services.Leaderboards
{
    public sealed class GetScoresOptions
    {
        /// <summary>How many entries to return (10 when not set).</summary>
        public int? Limit { get; set; }

        /// <summary>How many of the best entries to skip (0 when not set).</summary>
        public int? Offset { get; set; }
    }

    public sealed class LeaderboardsService
    {
        private const int DefaultLimit = 10;

        private static readonly LeaderboardsService instance = new LeaderboardsService();

        private LeaderboardsService()
        {
        }

        public static LeaderboardsService Instance => instance;

        /// <summary>
        /// Submits a score for the signed-in player; the board keeps each player's best.
        /// Returns the player's entry as it stands on the board afterwards.
        /// </summary>
        public async Task<LeaderboardEntry> AddPlayerScoreAsync(string leaderboardId, double score)
        {
            await Task.Yield();
            AuthenticationService auth = AuthenticationService.Instance;
            auth.RequireSignedIn();
            RequireId(leaderboardId);
            if (double.IsNaN(score) || double.IsInfinity(score))
            {
                throw new ArgumentException("Score must be a finite number.", nameof(score));
            }

            // Each call keeps the higher of the stored and new score, and boards always rank from
            // highest score down; the Unity Leaderboards service instead applies the sort order
            // and update rule each board is configured with, such as ascending order or keeping
            // the latest score.
            return LeaderboardStore.AddScore(leaderboardId, auth.PlayerId, auth.PlayerName, score);
        }

        /// <summary>The board best first (ties: earlier submission first), ranks from 0.</summary>
        public async Task<LeaderboardScoresPage> GetScoresAsync(string leaderboardId, GetScoresOptions options = null)
        {
            await Task.Yield();
            AuthenticationService.Instance.RequireSignedIn();
            RequireId(leaderboardId);
            int limit = options?.Limit ?? DefaultLimit;
            int offset = options?.Offset ?? 0;
            if (limit < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(options), "Limit must be at least 1.");
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(options), "Offset cannot be negative.");
            }

            return new LeaderboardScoresPage { Results = LeaderboardStore.GetScores(leaderboardId, offset, limit) };
        }

        private static void RequireId(string leaderboardId)
        {
            if (string.IsNullOrEmpty(leaderboardId))
            {
                throw new ArgumentException("Leaderboard id cannot be empty.", nameof(leaderboardId));
            }
        }
    }

    /// <summary>
    /// The boards, the server's: kept in leaderboards.json in the folder named by GAME_BOARD_DIR, else in
    /// the engine's data folder, and read on every call, so they outlast a run and other instances see them.
    /// Format: { "Next": n, "Boards": { "id": [ { "PlayerId", "PlayerName", "Score", "Seq", "Metadata" } ] } }
    /// where Seq orders submissions (lower = earlier).
    /// </summary>
    internal static class LeaderboardStore
    {
        private const string FileName = "leaderboards.json";

        private static readonly object gate = new object();

        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { WriteIndented = true };

        internal sealed class StoredEntry
        {
            public string PlayerId { get; set; }
            public string PlayerName { get; set; }
            public double Score { get; set; }
            public long Seq { get; set; }
            /// <summary>
            /// Nothing here ever sets Metadata, so entries always carry null; the Unity service
            /// stores metadata passed in through AddPlayerScoreOptions.
            /// </summary>
            public string Metadata { get; set; }
        }

        internal sealed class StoredBoards
        {
            public long Next { get; set; }
            public Dictionary<string, List<StoredEntry>> Boards { get; set; } = new Dictionary<string, List<StoredEntry>>();
        }

        internal static string FilePath
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("GAME_BOARD_DIR");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = UnityEngine.Engine.DataFolder;
                }

                Directory.CreateDirectory(folder);
                return Path.Combine(folder, FileName);
            }
        }

        internal static LeaderboardEntry AddScore(string leaderboardId, string playerId, string playerName, double score)
        {
            LeaderboardEntry result = null;
            Update(data =>
            {
                // An id with no board yet gets a new, empty board here, and GetScores returns an
                // empty page for such an id; the Unity service rejects ids of leaderboards that
                // were not created for the project.
                List<StoredEntry> board = Board(data, leaderboardId, true);
                StoredEntry mine = board.Find(e => e.PlayerId == playerId);
                if (mine == null)
                {
                    mine = new StoredEntry { PlayerId = playerId, PlayerName = playerName, Score = score, Seq = data.Next++ };
                    board.Add(mine);
                }
                else
                {
                    if (playerName != null)
                    {
                        mine.PlayerName = playerName;
                    }

                    if (score > mine.Score)
                    {
                        mine.Score = score;
                        mine.Seq = data.Next++;
                    }
                }

                Sort(board);
                result = ToEntry(mine, board.IndexOf(mine));
                return true;
            });
            return result;
        }

        internal static void RenamePlayer(string playerId, string playerName)
        {
            Update(data =>
            {
                bool changed = false;
                foreach (List<StoredEntry> board in data.Boards.Values)
                {
                    foreach (StoredEntry e in board)
                    {
                        if (e.PlayerId == playerId)
                        {
                            e.PlayerName = playerName;
                            changed = true;
                        }
                    }
                }

                return changed;
            });
        }

        internal static List<LeaderboardEntry> GetScores(string leaderboardId, int offset, int limit)
        {
            List<LeaderboardEntry> results = new List<LeaderboardEntry>();
            Update(data =>
            {
                List<StoredEntry> board = Board(data, leaderboardId, false);
                if (board == null)
                {
                    return false;
                }

                Sort(board);
                for (int i = offset; i < board.Count && results.Count < limit; i++)
                {
                    results.Add(ToEntry(board[i], i));
                }

                return false;
            });
            return results;
        }

        private static List<StoredEntry> Board(StoredBoards data, string leaderboardId, bool create)
        {
            if (!data.Boards.TryGetValue(leaderboardId, out List<StoredEntry> board) && create)
            {
                board = new List<StoredEntry>();
                data.Boards[leaderboardId] = board;
            }

            return board;
        }

        private static void Sort(List<StoredEntry> board)
        {
            board.Sort((a, b) =>
            {
                int byScore = b.Score.CompareTo(a.Score);
                return byScore != 0 ? byScore : a.Seq.CompareTo(b.Seq);
            });
        }

        private static LeaderboardEntry ToEntry(StoredEntry e, int rank)
        {
            return new LeaderboardEntry
            {
                PlayerId = e.PlayerId,
                PlayerName = e.PlayerName,
                Rank = rank,
                Score = e.Score,
                Metadata = e.Metadata
            };
        }

        /// <summary>
        /// Reads the file under an exclusive lock, lets <paramref name="change"/> work on it, and
        /// writes it back when it reports a change.
        /// </summary>
        private static void Update(Func<StoredBoards, bool> change)
        {
            lock (gate)
            {
                using (FileStream stream = OpenExclusive(FilePath))
                {
                    StoredBoards data = Read(stream);
                    if (!change(data))
                    {
                        return;
                    }

                    stream.SetLength(0);
                    JsonSerializer.Serialize(stream, data, jsonOptions);
                }
            }
        }

        private static StoredBoards Read(FileStream stream)
        {
            if (stream.Length == 0)
            {
                return new StoredBoards();
            }

            StoredBoards data;
            try
            {
                data = JsonSerializer.Deserialize<StoredBoards>(stream, jsonOptions);
            }
            catch (JsonException e)
            {
                throw new InvalidDataException($"The leaderboard file {FilePath} is not valid: {e.Message}", e);
            }

            data ??= new StoredBoards();
            data.Boards ??= new Dictionary<string, List<StoredEntry>>();
            long next = data.Next;
            foreach (List<StoredEntry> board in data.Boards.Values)
            {
                board.RemoveAll(e => e == null || e.PlayerId == null);
                foreach (StoredEntry e in board)
                {
                    next = Math.Max(next, e.Seq + 1);
                }
            }

            data.Next = next;
            stream.Position = 0;
            return data;
        }

        private static FileStream OpenExclusive(string path)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException) when (attempt < 50)
                {
                    // Another instance holds the file; try again shortly.
                    Thread.Sleep(20);
                }
            }
        }
    }
}

namespace Unity.Services.Leaderboards.Models
{
    /// <summary>One row of a board.</summary>
    public sealed class LeaderboardEntry
    {
        public string PlayerId { get; internal set; }
        public string PlayerName { get; internal set; }
        public int Rank { get; internal set; }
        public double Score { get; internal set; }
        public string Metadata { get; internal set; }
    }

    /// <summary>A page of a board, best first.</summary>
    public sealed class LeaderboardScoresPage
    {
        /// <summary>
        /// Only Results is filled in this stub; the Unity service's page also reports Offset, Limit
        /// and Total.
        /// </summary>
        public List<LeaderboardEntry> Results { get; internal set; }
    }
}

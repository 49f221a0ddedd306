// Stand-in for Unity Authentication (anonymous sign-in, player id and name): a plain local stand-in for the online sign-in service.
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Unity.Services.Core;
using Unity.Services.Leaderboards;

namespace Unity.Services.Authentication
{
    public sealed class AuthenticationService
    {
        private const int MaxNameLength = 50;

        private const string FileName = "player.json";

        private static readonly AuthenticationService instance = new AuthenticationService();

        private string playerId;
        private string playerName;

        private AuthenticationService()
        {
        }

        public static AuthenticationService Instance => instance;

        /// <summary>The signed-in player's id (32 hex characters), or null before sign-in.</summary>
        public string PlayerId => playerId;

        internal bool IsSignedIn => playerId != null;

        internal string PlayerName => playerName;

        private static string FilePath => Path.Combine(UnityEngine.Engine.DataFolder, FileName);

        /// <summary>
        /// Signs in as this device's anonymous player, kept in the data folder; the first sign-in on a
        /// device makes a new player with a fresh random id.
        /// </summary>
        public async Task SignInAnonymouslyAsync()
        {
            await Task.Yield();
            if (!UnityServices.IsInitialized)
            {
                throw new InvalidOperationException("Unity Services are not initialized; call UnityServices.InitializeAsync first.");
            }

            StoredPlayer stored = File.Exists(FilePath) ? JsonSerializer.Deserialize<StoredPlayer>(File.ReadAllText(FilePath)) : null;
            playerId = stored?.PlayerId ?? Guid.NewGuid().ToString("N");
            playerName = stored?.PlayerName;
            Save();
        }

        /// <summary>
        /// Stores the name with '#' and four random digits after it, records it on this player's
        /// board entries, and returns the stored name.
        /// </summary>
        public async Task<string> UpdatePlayerNameAsync(string playerName)
        {
            await Task.Yield();
            RequireSignedIn();
            if (string.IsNullOrEmpty(playerName))
            {
                throw new ArgumentException("Player name cannot be empty.", nameof(playerName));
            }

            if (playerName.Length > MaxNameLength)
            {
                throw new ArgumentException($"Player name cannot exceed {MaxNameLength} characters.", nameof(playerName));
            }

            foreach (char c in playerName)
            {
                if (char.IsWhiteSpace(c))
                {
                    throw new ArgumentException("Player name cannot contain whitespace.", nameof(playerName));
                }
            }

            string stored = playerName + "#" + Random.Shared.Next(0, 10000).ToString("D4");
            this.playerName = stored;
            Save();
            LeaderboardStore.RenamePlayer(playerId, stored);
            return stored;
        }

        private void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(new StoredPlayer { PlayerId = playerId, PlayerName = playerName }));
        }

        internal void RequireSignedIn()
        {
            if (!UnityServices.IsInitialized)
            {
                throw new InvalidOperationException("Unity Services are not initialized; call UnityServices.InitializeAsync first.");
            }

            if (playerId == null)
            {
                throw new InvalidOperationException("Player is not signed in.");
            }
        }

        private sealed class StoredPlayer
        {
            public string PlayerId { get; set; }
            public string PlayerName { get; set; }
        }
    }
}

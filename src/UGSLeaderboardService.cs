/*
 * Wraps Unity Gaming Services leaderboards in a singleton that lasts across scenes. It signs in
 * anonymously once at Awake, submits scores under a chosen display name and loads the top entries
 * for the UI. Because the public entry points are async void, they report results through EventBus
 * events rather than return values. A lower-case set of names already on the board is rebuilt on
 * each load and before each submission, and it backs the uniqueness check in ValidatePlayerName.
 * AddScore and GetLeaderboard refuse to run until isInitialized is set, which happens only after
 * sign-in succeeds.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;

public class UGSLeaderboardService : MonoBehaviour
{
    [Header("UGS Settings")] [SerializeField]
    private string leaderboardId = "highscores_global";

    /// <summary>
    /// The page size for every score request, so both the displayed board and the set of taken
    /// names see only this many top entries.
    /// </summary>
    [SerializeField] private int maxEntries = 100;

    public string defaultPlayerName = "anonym";

    [Header("Name Validation")] [SerializeField]
    private bool enableNameValidation = true;

    public int minNameLength = 2;
    public int maxNameLength = 12;
    [SerializeField] private bool allowOnlyAlphanumeric = true;


    private bool isInitialized;

    /// <summary>
    /// Lower-case names of other players, with the service's suffix cut off, filled by
    /// RefreshExistingNames and GetLeaderboard.
    /// </summary>
    private HashSet<string> existingPlayerNames = new HashSet<string>();
    private Dictionary<string, int> starsCache = new Dictionary<string, int>();

    // Singleton
    public static UGSLeaderboardService Instance { get; private set; }

    /// <summary>
    /// Keeps the first instance across scene loads and destroys later copies, so initialization
    /// runs only once.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            InitializeUGS();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Because this is async void, exceptions are caught here and only logged; isInitialized stays
    /// false if initialization or sign-in fails.
    /// </summary>
    async void InitializeUGS()
    {
        try
        {
            await UnityServices.InitializeAsync();
            await AuthenticationService.Instance.SignInAnonymouslyAsync();
            // Set before the name refresh, because RefreshExistingNames returns at once while the
            // flag is false.
            isInitialized = true;
            // For example, "anonym" becomes "anonym_" followed by the first four characters of the
            // player id.
            defaultPlayerName +=  "_" + AuthenticationService.Instance.PlayerId.Substring(0, 4);
            await RefreshExistingNames();
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed to initialize UGS: {e.Message}");
        }
    }

    // Add score to leaderboard
    public async void AddScore(string playerName, int score, int stars = 0)
    {
        // Failures report TriggerScoreAdded(false), and a successful submission reports true from
        // SubmitScoreToLeaderboard.
        if (!isInitialized)
        {
            Debug.LogError("UGS not initialized!");
            EventBus.TriggerScoreAdded(false);
            return;
        }

        // Reloads the board first, so the uniqueness check sees names taken since the last load.
        await RefreshExistingNames();

        // Validate player name
        if (enableNameValidation)
        {
            var validationResult = ValidatePlayerName(playerName);
            if (!validationResult.IsValid)
            {
                Debug.LogError($"Invalid player name: {validationResult.ErrorMessage}");
                EventBus.TriggerScoreAdded(false);
                return;
            }

            // The validated name is passed on unchanged; the lower-case form is used only for the
            // uniqueness lookup.
            playerName = validationResult.CleanName;
        }


        // A blank name can reach this point only when validation is off, because
        // ValidatePlayerName rejects blank names.
        if (string.IsNullOrEmpty(playerName.Trim()))
        {
            playerName = defaultPlayerName;
        }

        try
        {
            // Stars are not sent to the service. They are kept locally under LastStars, and
            // GetLeaderboard shows them on the current player's own row only.
            PlayerPrefs.SetInt("LastStars", stars);
            PlayerPrefs.Save();
            await AuthenticationService.Instance.UpdatePlayerNameAsync(playerName);
            await SubmitScoreToLeaderboard(score);
        }
        catch (Exception e)
        {
            // When the name update fails, the score is still submitted, without the new name.
            Debug.LogError($"Failed to set player name: {e.Message}");
            await SubmitScoreToLeaderboard(score);
        }
    }

    /// <summary>
    /// When useDefaultName is set, the default name is applied before the score is posted. Errors
    /// are caught here, so callers that await this method never see an exception.
    /// </summary>
    private async Task SubmitScoreToLeaderboard(int score, int stars = 0, bool useDefaultName = false)
    {
        try
        {
            if (useDefaultName)
            {
                await AuthenticationService.Instance.UpdatePlayerNameAsync(defaultPlayerName);
            }

            await LeaderboardsService.Instance.AddPlayerScoreAsync(leaderboardId, score);
            EventBus.TriggerScoreAdded(true);
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed to submit score: {e.Message}");
            EventBus.TriggerScoreAdded(false);
        }
    }

    // Get entire leaderboard (Top 100 default)
    public async void GetLeaderboard()
    {
        // An empty list is still sent when not initialized or when the request fails, so the UI
        // can leave its loading state.
        if (!isInitialized)
        {
            Debug.LogError("UGS not initialized!");
            EventBus.TriggerLeaderBoardLoaded(new List<LeaderboardEntry>());
            return;
        }

        try
        {
            var scoresResponse = await LeaderboardsService.Instance.GetScoresAsync(
                leaderboardId,
                new GetScoresOptions { Limit = maxEntries, Offset = 0 }
            );

            List<LeaderboardEntry> entries = new List<LeaderboardEntry>();
            string currentPlayerId = AuthenticationService.Instance.PlayerId;
            // The set of taken names is rebuilt from this response as a side effect, in the same
            // way RefreshExistingNames builds it.
            existingPlayerNames.Clear();

            foreach (var entry in scoresResponse.Results)
            {
                int stars = 0;
                // Entries without a name are shown as Player_ followed by the first four
                // characters of their player id.
                string name = string.IsNullOrEmpty(entry.PlayerName) ? $"Player_{entry.PlayerId.Substring(0, 4)}" : entry.PlayerName;
                // The current player's own name is not counted as taken, so the player can keep it.
                if (!string.IsNullOrEmpty(name) && entry.PlayerId != currentPlayerId)
                {
                    // The "#" and four digits the service appends are cut off, and the name is added
                    // in lower case, as RefreshExistingNames does, for ValidatePlayerName's lookup.
                    string cleanName = name.Length > 5 ? name.Substring(0, name.Length - 5) : name;
                    existingPlayerNames.Add(cleanName.ToLower());
                }
                // Only the current player's row gets stars, read from the value AddScore last
                // stored; every other row keeps 0.
                if (entry.PlayerId == currentPlayerId)
                {
                    stars = PlayerPrefs.GetInt("LastStars", 0);
                }

                bool isCurrentPlayer = entry.PlayerId == currentPlayerId;

                // The score is cast to int, which drops any fraction, and the displayed rank is
                // the service's rank plus one.
                entries.Add(new LeaderboardEntry
                {
                    rank = entry.Rank + 1,
                    playerName = name,
                    score = (int)entry.Score,
                    metadata = entry.Metadata?.ToString() ?? "",
                    isCurrentPlayer = isCurrentPlayer,
                    stars = stars
                });
            }

            EventBus.TriggerLeaderBoardLoaded(entries);
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed to get leaderboard: {e.Message}");
            EventBus.TriggerLeaderBoardLoaded(new List<LeaderboardEntry>());
        }
    }

    // Set player name
    public async void SetPlayerName(string name)
    {
        // Unlike AddScore, this skips validation and the initialized check and raises no event; a
        // failure is only logged.
        try
        {
            await AuthenticationService.Instance.UpdatePlayerNameAsync(name);
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed to set player name: {e.Message}");
        }
    }

    /// <summary>
    /// The checks run in order and the first failure is returned: blank, shorter than
    /// minNameLength, longer than maxNameLength, not alphanumeric when that is enforced, then
    /// already taken. With the defaults, "Jo" passes the length checks, "Jo_1" fails the character
    /// check, and a 13-character name fails the length check.
    /// </summary>
    public NameValidationResult ValidatePlayerName(string playerName)
    {
        if (string.IsNullOrWhiteSpace(playerName))
        {
            return new NameValidationResult { IsValid = false, ErrorMessage = "Name cannot be empty" };
        }

        if (playerName.Length < minNameLength)
        {
            return new NameValidationResult
            {
                IsValid = false, ErrorMessage = $"Name must be at least {minNameLength} characters long"
            };
        }

        if (playerName.Length > maxNameLength)
        {
            return new NameValidationResult
                { IsValid = false, ErrorMessage = $"Name cannot exceed {maxNameLength} characters" };
        }

        // Проверка на допустимые символы
        if (allowOnlyAlphanumeric && !System.Text.RegularExpressions.Regex.IsMatch(playerName, @"^[a-zA-Z0-9]+$"))
        {
            return new NameValidationResult { IsValid = false, ErrorMessage = "Only letters and numbers are allowed" };
        }

        // The typed name has no "#" suffix; it is looked up in lower case, as the board's names
        // are stored, so the lookup ignores case.
        // Проверка на уникальность
        if (existingPlayerNames.Contains(playerName.ToLower()))
        {
            return new NameValidationResult { IsValid = false, ErrorMessage = $"Name '{playerName}' is already taken" };
        }

        // CleanName is the input, unchanged.
        return new NameValidationResult { IsValid = true, CleanName = playerName };
    }

    /// <summary>
    /// Passes the name straight to ValidatePlayerName.
    /// </summary>
    public NameValidationResult CheckNameValidity(string playerName)
    {
        return ValidatePlayerName(playerName);
    }

    /// <summary>
    /// The set is cleared only after the request succeeds, so a failed request keeps the previous
    /// names.
    /// </summary>
    private async Task RefreshExistingNames()
    {
        if (!isInitialized) return;

        try
        {
            // Загружаем ВСЮ таблицу (или достаточно большую)
            var scoresResponse = await LeaderboardsService.Instance.GetScoresAsync(
                leaderboardId,
                new GetScoresOptions { Limit = maxEntries, Offset = 0 }
            );

            existingPlayerNames.Clear();

            foreach (var entry in scoresResponse.Results)
            {
                // The current player's own name is not counted as taken, so the player can keep it.
                if (!string.IsNullOrEmpty(entry.PlayerName) && entry.PlayerId != AuthenticationService.Instance.PlayerId)
                {
                    // For example, "Alice#1234" becomes "alice", while names of five characters or
                    // fewer are kept whole.
                    string name = entry.PlayerName;
                        // The "#" and four digits the service appends are cut off.
                        string cleanName = name.Length > 5 ? name.Substring(0, name.Length - 5) : name;
                        // Stored in lower case; ValidatePlayerName looks names up in lower case too.
                        if(!string.IsNullOrEmpty(cleanName)) existingPlayerNames.Add(cleanName.ToLower());
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed to refresh existing names: {e.Message}");
        }
    }
}

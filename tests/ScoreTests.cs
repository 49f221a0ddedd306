/*
 * Plays to game over and checks the submit panel, the name checks, sending or saving the score
 * offline, the leaderboard screen and its rows, and ScorePersistence's best and pending scores.
 * The helpers read the rows built under Entries, with their texts, colours and single shown star.
 * GameOver starts a game and deals lens damage large enough to end it, and OtherPlayer posts a
 * score from another device before switching back. PlayerPrefs, reachability overrides and device
 * switching set up what each case needs.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Issue 5: game over, the score's submission, the leaderboard, and the rules under them.</summary>
public class ScoreTests : GameTest
{
    private static TMP_InputField NameInput => GameObject.Find("NameInput").GetComponent<TMP_InputField>();
    private static ColorPaletteManager.ColorPalette Palette => ColorPaletteManager.Instance.CurrentPalette;

    private static List<Transform> Rows() => GameObject.Find("Entries").transform.Cast<Transform>().ToList();
    private static string Text(Transform row, string name) => row.Find(name).GetComponent<TMP_Text>().text;
    private static Color TextColor(Transform row) => row.Find("NameText").GetComponent<TMP_Text>().color;
    private static Color Background(Transform row) => row.GetComponent<Image>().color;
    /// <summary>
    /// Returns the index of the one active child under StarsContainer; more or fewer than one
    /// active child fails the test.
    /// </summary>
    private static int Star(Transform row)
    {
        Transform stars = row.Find("StarsContainer");
        List<int> shown = Enumerable.Range(0, stars.childCount).Where(i => stars.GetChild(i).gameObject.activeSelf).ToList();
        Assert.Single(shown);
        return shown[0];
    }

    /// <summary>A game in the Game scene, lost at once.</summary>
    private void GameOver()
    {
        Start("Game");
        host.Wait(0.5f);
        // Damage far above any lens health ends the game, and one frame lets the result show.
        LensDamageSystem.Instance.ApplyDamageToLens(100000f);
        host.Frame();
    }

    /// <summary>A player other than this test's: signs in (a run of its own) and posts a score.</summary>
    private void OtherPlayer(string name, int score)
    {
        Device("other");
        Start();
        host.Wait(0.5f);
        UGSLeaderboardService.Instance.AddScore(name, score);
        host.Wait(1f);
        // Device(null) switches back after the other player's score has been posted.
        Device(null);
    }

    private void Say(string command) => host.Execute(command);

    [Fact]
    public void GameOverShowsTheSubmitPanel()
    {
        PlayerPrefs.SetString("LastPlayerName", "Alice");
        Start();
        Say("click Play");
        host.Wait(40f); // through the first boss, for a score
        Say("click Upgrade1");
        host.Wait(3f);
        int score = GameManager.Instance.CurrentScore;
        // The seconds part of the timer with leading zeros trimmed, so "0:07" becomes "7",
        // matching the panel's text.
        string seconds = Value("Timer").Split(':')[1].TrimStart('0');
        Assert.True(score > 0);
        Assert.Null(GameObject.Find("SubmitPanel"));

        LensDamageSystem.Instance.ApplyDamageToLens(100000f);
        host.Frame();

        Assert.NotNull(GameObject.Find("SubmitPanel"));
        Assert.Equal("GAME OVER", Value("Title"));
        Assert.Equal(score.ToString(), Value("FinalScore"));
        Assert.Equal($"Time remained: {seconds}s", Value("Time"));
        Assert.Equal("Alice", NameInput.text);
        // Game over must also have stored the score as the high score.
        Assert.Equal(score, PlayerPrefs.GetInt("HighScore", 0));
        NoErrors();
    }

    [Fact]
    public void SubmitChecksTheNameThenSendsOrSavesTheScore()
    {
        GameOver();
        // Each bad name must leave its own message in place of submitting.
        foreach (var (name, message) in new[]
        {
            ("", "Name cannot be empty"), ("Bob!", "Only letters and numbers are allowed"),
            ("A", "Name must be at least 2 characters long"),
        })
        {
            Say("type NameInput " + name);
            Say("click Submit");
            Assert.Equal(message, Value("Message"));
        }
        Say("type NameInput Alice");
        // Pressing Enter in the input must submit, as the button does.
        Say("enter NameInput");
        Assert.Equal("Submitting score...", Value("Message"));
        host.Wait(1f);
        Assert.Equal("Score submitted successfully!", Value("Message"));
        Assert.Null(ScorePersistence.GetBestScore()); // cleared once the board has it
        NoErrors();

        Fresh();
        // With no network, the score is kept locally and counted as waiting.
        Application.reachabilityOverride = NetworkReachability.NotReachable;
        GameOver();
        Say("type NameInput Carol");
        Say("click Submit");
        Assert.Equal("Score saved. 1 score(s) waiting for internet connection.", Value("Message"));
        Assert.Equal("Carol", ScorePersistence.GetBestScore().playerName);
        Say("click Cancel");
        Assert.Null(GameObject.Find("SubmitPanel"));
        NoErrors();
    }

    [Fact]
    public void LeaderboardListsTheBoardBestFirst()
    {
        Start();
        Say("click Leaderboard"); // before sign-in: the service answers at once with an empty board
        host.Wait(2f);
        Assert.Equal("No scores available", Value("Info"));
        // The one error logged by the early request is expected, and it is cleared so that
        // NoErrors passes.
        Assert.Contains("UGS not initialized!", Assert.Single(errors));
        errors.Clear();
        Assert.Empty(Rows());
        Assert.Null(GameObject.Find("Play")); // opened from the Menu
        UGSLeaderboardService.Instance.AddScore("Alice", 700);
        host.Wait(1f);
        Say("click Refresh");
        host.Wait(1f);
        Assert.Equal("Alice", Text(Rows().Single(), "NameText"));
        Say("click Menu");
        // The first line of Show names the active scene.
        Assert.Equal("scene: Menu", Show().Split('\n')[0].Trim());
        NoErrors();

        // A second device, "b", loses at once with a score of 0 and names itself Bob;
        // ToLeaderboard then opens the board.
        Device("b");
        GameOver();
        Say("type NameInput Bob");
        Say("click ToLeaderboard");
        host.Wait(2f);
        Assert.Equal("scene: Leaderboard", Show().Split('\n')[0].Trim());
        List<Transform> rows = Rows();
        Assert.Equal(new[] { "1.", "2." }, rows.Select(r => Text(r, "RankText")));
        Assert.Equal(new[] { "Alice", "Bob" }, rows.Select(r => Text(r, "NameText")));
        Assert.Equal(new[] { "700", "0" }, rows.Select(r => Text(r, "ScoreText")));
        // Alice's 700 shows star index 2 and Bob's 0 shows index 0.
        Assert.Equal(new[] { 2, 0 }, rows.Select(Star));
        Assert.Equal(Palette.leaderboard1PlaceColor, TextColor(rows[0]));
        // Bob is the current player, so his row's background is leaderboardCurrentColor.
        Assert.Equal(Palette.leaderboardCurrentColor, Background(rows[1]));
        Say("click Play");
        Assert.Equal("scene: Game", Show().Split('\n')[0].Trim());
        NoErrors();

        // A later run of the same device re-submits the saved best as the same player: Bob is listed once.
        Device("b");
        Start();
        Say("wait 1");
        Say("click Leaderboard");
        Say("wait 1");
        Say("click Refresh");
        Say("wait 1");
        Assert.Equal(new[] { "Alice", "Bob" }, Rows().Select(r => Text(r, "NameText")));
        NoErrors();
    }

    [Fact]
    public void NameValidationRejectsEmptyShortLongSymbolsAndTakenNames()
    {
        OtherPlayer("Bob", 10); // stored as "Bob#dddd": its lookup key is "bob"
        Start();
        host.Wait(1f);
        UGSLeaderboardService service = UGSLeaderboardService.Instance;
        // Blank names count as empty, 12 characters pass and 13 fail, and the taken check ignores
        // case.
        foreach (var (name, message) in new[]
        {
            ("", "Name cannot be empty"), ("   ", "Name cannot be empty"),
            ("A", "Name must be at least 2 characters long"),
            ("ABCDEFGHIJKLM", "Name cannot exceed 12 characters"),
            ("Bo b", "Only letters and numbers are allowed"), ("Bob_1", "Only letters and numbers are allowed"),
            ("Bob", "Name 'Bob' is already taken"), ("bOB", "Name 'bOB' is already taken"),
            ("Xobabcd", null), ("Alice", null), ("ABCDEFGHIJKL", null),
        })
        {
            NameValidationResult result = service.ValidatePlayerName(name);
            Assert.True(result.IsValid == (message == null), name);
            Assert.Equal(message, result.ErrorMessage);
        }

        // On the "other" device, where Bob's score was posted, Bob is a valid name.
        Device("other"); // Bob's own device keeps his name
        Start();
        host.Wait(1f);
        Assert.True(UGSLeaderboardService.Instance.ValidatePlayerName("Bob").IsValid);
    }

    [Fact]
    public void ScorePersistenceKeepsTheBestScoreAndCountsItPendingOffline()
    {
        Application.reachabilityOverride = NetworkReachability.NotReachable;
        Assert.Null(ScorePersistence.GetBestScore());
        Assert.Equal(0, ScorePersistence.GetPendingCount());
        // Only a score above the saved best replaces it: Ann's 0 is first, Ben's 0 ties and is
        // kept out, Ben's 120 replaces it, and Cy's 119 does not.
        ScorePersistence.SaveScore("Ann", 0, 1); // a first score is a record, even 0
        Assert.Equal(1, ScorePersistence.GetPendingCount());
        ScorePersistence.SaveScore("Ben", 0, 1); // a tie is not
        ScorePersistence.SaveScore("Ben", 120, 1);
        ScorePersistence.SaveScore("Cy", 119, 1);

        Fresh(); // a new run reads it from the data folder
        Application.reachabilityOverride = NetworkReachability.NotReachable;
        ScorePersistence.ScoreData best = ScorePersistence.GetBestScore();
        Assert.Equal(("Ben", 120), (best.playerName, best.score));
        // Pending shows 1 only while the network is unreachable: reachable, it reads 0, and after
        // clearing it also reads 0.
        Assert.Equal(1, ScorePersistence.GetPendingCount());
        Application.reachabilityOverride = NetworkReachability.ReachableViaLocalAreaNetwork;
        Assert.Equal(0, ScorePersistence.GetPendingCount());
        Application.reachabilityOverride = NetworkReachability.NotReachable;
        ScorePersistence.ClearBestScore();
        Assert.Equal(0, ScorePersistence.GetPendingCount());
    }

    [Fact]
    public void RowsShowStarsCutNamesPodiumColoursAndTheCurrentPlayer()
    {
        Start();
        host.Wait(0.5f);
        Say("click Leaderboard");
        host.Wait(2f);
        int[] scores = { 3000, 2999, 1000, 999, 500, 499, 300, 299 };
        // Entries are fed straight to the leaderboard view through the event, with ranks 1 to 8
        // and the second row marked as the current player.
        EventBus.TriggerLeaderBoardLoaded(scores.Select((s, i) => new LeaderboardEntry
        {
            rank = i + 1, playerName = $"P{i}name#{1000 + i}", score = s, isCurrentPlayer = i == 1,
        }).ToList());

        List<Transform> rows = Rows();
        // Stars follow score bands with thresholds at 3000, 1000, 500 and 300: 3000 gives 4, 2999
        // and 1000 give 3, and 299 gives 0.
        Assert.Equal(new[] { 4, 3, 3, 2, 2, 1, 1, 0 }, rows.Select(Star));
        // Everything from '#' on is cut from the shown names.
        Assert.Equal(scores.Select((_, i) => $"P{i}name"), rows.Select(r => Text(r, "NameText")));
        Assert.Equal(new[] { Palette.leaderboard1PlaceColor, Palette.leaderboard2PlaceColor, Palette.leaderboard3PlaceColor,
            Palette.leaderboardDefaultColor }, rows.Take(4).Select(TextColor));
        Assert.Equal(Palette.leaderboardCurrentColor, Background(rows[1])); // over its podium tint
        // The fourth row is past the podium and not the current player, so its background is plain
        // white.
        Assert.Equal(Color.white, Background(rows[3]));
        NoErrors();
        // The first three rows' background (an Image right under the row): their podium colour at 10% alpha.
        foreach (var (row, c) in new[] { (rows[0], Palette.leaderboard1PlaceColor), (rows[2], Palette.leaderboard3PlaceColor) })
            Assert.Contains(new Color(c.r, c.g, c.b, 0.1f), row.GetComponentsInChildren<Image>().Select(i => i.color));
    }
}

/*
 * Shows the leaderboard screen. It asks UGSLeaderboardService for the board, waits for the
 * OnLeaderboardLoaded event, then builds one row from entryPrefab for each entry. Each row gets
 * rank colors, a star tier based on the score, and a highlight if it belongs to the current
 * player. A refresh first submits the local best score, clears the old rows and disables the
 * refresh button until the event arrives. The play and menu buttons hand off to
 * GameSceneManagerWrapper, and the play button is hidden when the screen was opened from the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class UGSLeaderboardUI : MonoBehaviour
{
    [Header("UI References")] [SerializeField]
    private GameObject leaderboardPanel;

    [SerializeField] private Transform entriesContainer;
    [SerializeField] private GameObject entryPrefab;
    [Header("UI Buttons")] [SerializeField] private Button refreshButton;

    [SerializeField] private Button playButton;
    [SerializeField] private Button menuButton;

    [Header("Display Settings")] [SerializeField]
    private int maxEntriesToShow = 100;


    [SerializeField] private TextMeshProUGUI infoText;

    // Colors for different ranks
    private Color firstPlaceColor = Color.yellow;
    /// <summary>
    /// Like firstPlaceColor, these defaults are replaced by palette colors in SetColors whenever a
    /// ColorPaletteManager exists.
    /// </summary>
    private Color secondPlaceColor = Color.gray;
    private Color thirdPlaceColor = new Color(0.8f, 0.45f, 0.2f); // Bronze color
    private Color currentPlaceColor = Color.black;
    private Color normalColor = Color.white;

    /// <summary>
    /// Rows created by DisplayEntries and destroyed by ClearEntries before each new request.
    /// </summary>
    private List<GameObject> currentEntries = new List<GameObject>();
    private bool isLoading;

    private void Awake()
    {
        refreshButton.onClick.AddListener(RefreshLeaderboard);
        playButton.onClick.AddListener(PlayGame);
        menuButton.onClick.AddListener(ExitMenu);

        // Coming from the menu hides the play button; any other previous scene shows it.
        if (GameSceneManagerWrapper.Instance.GetPreviousSceneName() == GameSceneManager.MENU)
        {
            playButton.gameObject.SetActive(false);
        }
        else
        {
            playButton.gameObject.SetActive(true);
        }

        SetColors();
    }

    void Start()
    {
        // Loading starts in Start, after OnEnable has subscribed, and another refresh follows one second
        // later. The isLoading flag makes the second call do nothing if the first load is still running.
        ShowLeaderboard();
        Invoke("RefreshLeaderboard", 1f);
    }

    void SetColors()
    {
        if (ColorPaletteManager.Instance != null)
        {
            firstPlaceColor = ColorPaletteManager.Instance.CurrentPalette.leaderboard1PlaceColor;
            secondPlaceColor = ColorPaletteManager.Instance.CurrentPalette.leaderboard2PlaceColor;
            thirdPlaceColor = ColorPaletteManager.Instance.CurrentPalette.leaderboard3PlaceColor;
            currentPlaceColor = ColorPaletteManager.Instance.CurrentPalette.leaderboardCurrentColor;
            normalColor = ColorPaletteManager.Instance.CurrentPalette.leaderboardDefaultColor;
        }
    }

    public void ShowLeaderboard()
    {

        // Without the service, only the message is shown and no request is made.
        if (UGSLeaderboardService.Instance == null)
        {
            Debug.LogError("UGSLeaderboardService instance is null!");
            infoText.text = "Leaderboard system not ready";
            return;
        }

        RefreshLeaderboard();
    }

    public void PlayGame()
    {
        GameSceneManagerWrapper.Instance.StartGame();
    }

    public void ExitMenu()
    {
        GameSceneManagerWrapper.Instance.OpenMenu();
    }

    private void RefreshLeaderboard()
    {
        // Prevents overlapping requests; the flag is cleared only when OnLeaderboardLoaded runs.
        // Without the service nothing is requested, and ShowLeaderboard's message stays.
        if (isLoading || UGSLeaderboardService.Instance == null) return;

        //Show own progress in leaderboard if avaliable (personal_best on top if not in top 100)
        ScorePersistence.SubmitBestScore();

        // The button stays disabled and the text reads Loading... until OnLeaderboardLoaded runs.
        isLoading = true;
        refreshButton.interactable = false;
        infoText.text = "Loading...";

        // Old rows are removed before the request, so a failed or empty load leaves the list
        // empty.
        ClearEntries();
        UGSLeaderboardService.Instance.GetLeaderboard();
    }
    /// <summary>
    /// Subscribed while the component is enabled and unsubscribed when it is disabled.
    /// </summary>
    private void OnEnable()
    {
        EventBus.OnLeaderboardLoaded += OnLeaderboardLoaded;
    }

    private void OnDisable()
    {
        EventBus.OnLeaderboardLoaded -= OnLeaderboardLoaded;
    }

    private void OnLeaderboardLoaded(List<LeaderboardEntry> entries)
    {
        // The loading state is reset first, so even an empty result turns the refresh button back
        // on.
        isLoading = false;
        refreshButton.interactable = true;

        if (entries == null || entries.Count == 0)
        {
            infoText.text = $"No scores available";
            return;
        }

        infoText.text = $"Here is your best score";

        DisplayEntries(entries);
    }

    private void DisplayEntries(List<LeaderboardEntry> entries)
    {
        if (entryPrefab == null || entriesContainer == null)
        {
            Debug.LogError("UI components not assigned!");
            return;
        }

        // Shows at most maxEntriesToShow rows. Null entries are skipped but still use up their
        // position, so displayRank can skip a number.
        int entriesToShow = Mathf.Min(entries.Count, maxEntriesToShow);

        for (int i = 0; i < entriesToShow; i++)
        {
            LeaderboardEntry entry = entries[i];
            if (entry != null)
            {
                GameObject entryObj = Instantiate(entryPrefab, entriesContainer);
                currentEntries.Add(entryObj);

                SetupEntryUI(entryObj, entry, i + 1);
            }
        }
    }

    /// <summary>
    /// Looks up child objects by name (RankText, NameText, ScoreText, BossText, StarsContainer), so
    /// the prefab needs children with these names.
    /// </summary>
    private void SetupEntryUI(GameObject entryObj, LeaderboardEntry entry, int displayRank)
    {
        TextMeshProUGUI rankText = entryObj.transform.Find("RankText").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI nameText = entryObj.transform.Find("NameText").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI scoreText = entryObj.transform.Find("ScoreText").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI iterationText = entryObj.transform.Find("BossText").GetComponent<TextMeshProUGUI>();
        Transform starsContainer = entryObj.transform.Find("StarsContainer");

        if (rankText == null || nameText == null || scoreText == null)
        {
            Debug.LogError("UI text components not found!");
            return;
        }

        rankText.text = $"{entry.rank}.";
        string displayName = entry.playerName;
        int starIndex = 0;
        // Sets the star tier from the score: 3000 or more gives 4, 1000 or more gives 3, 500 or
        // more gives 2, 300 or more gives 1, and anything lower gives 0. A score of 750 gives 2.
        if (entry.score >= 3000)
        {
            starIndex = 4;
        }
        else if (entry.score >= 1000)
        {
            starIndex = 3;
        }
        else if (entry.score >= 500)
        {
            starIndex = 2;
        }
        else if (entry.score >= 300)
        {
            starIndex = 1;
        }

        // Names longer than five characters lose their last five characters (the "#" and four digits
        // the service appends), and a trailing "#" is then removed.
        displayName = (displayName.Length > 5) ? displayName.Substring(0, displayName.Length - 5) : displayName;
        if (displayName.EndsWith("#"))
        {
            displayName = displayName.Substring(0, displayName.Length - 1);
        }

        nameText.text = displayName;

        scoreText.text = entry.score.ToString();
        iterationText.text = entry.iteration.ToString();

        // Exactly one child is active, the one at starIndex, so child 0 is the one shown for
        // scores under 300.
        if (starsContainer != null)
        {
            for (int i = 0; i < starsContainer.childCount; i++)
            {
                starsContainer.GetChild(i).gameObject.SetActive(i == starIndex);
            }
        }

        // Цвета для первых мест
        Color rankColor = normalColor;
        // Text colors follow the service's rank, while the background tint below follows the row's
        // position in the shown list.
        if (entry.rank == 1)
            rankColor = firstPlaceColor;
        else if (entry.rank == 2)
            rankColor = secondPlaceColor;
        else if (entry.rank == 3)
            rankColor = thirdPlaceColor;

        rankText.color = rankColor;
        nameText.color = rankColor;
        scoreText.color = rankColor;

        // Фон для первых трех
        if (displayRank <= 3)
        {
            // GetComponentsInChildren also returns the row's own Image. The parent check keeps
            // only Images that are direct children of the row, and these are tinted with the rank
            // color at 10% alpha.
            Image[] backgrounds = entryObj.GetComponentsInChildren<Image>();
            foreach (Image bg in backgrounds)
            {
                if (bg.transform.parent == entryObj.transform) // Только основной фон
                {
                    bg.color = new Color(rankColor.r, rankColor.g, rankColor.b, 0.1f);
                }
            }
        }

        // Подсветка текущего игрока
        if (entry.isCurrentPlayer)
        {
            // Sets the row's root Image, which the tint above never touches, so the highlight
            // color is kept.
            HighlightCurrentPlayerEntry(entryObj);
        }
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, but the list is cleared at once, so new rows
    /// are tracked separately.
    /// </summary>
    private void ClearEntries()
    {
        foreach (GameObject entry in currentEntries)
        {
            Destroy(entry);
        }

        currentEntries.Clear();
    }

    private void HighlightCurrentPlayerEntry(GameObject entryObj)
    {
        if (entryObj == null) return;

        Image background = entryObj.GetComponent<Image>();
        if (background != null)
        {
            background.color = currentPlaceColor;
        }
    }
}

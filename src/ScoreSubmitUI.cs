/*
 * Drives the end-of-round panel where the player names and submits a score. Event bus messages
 * feed it: a submit-result event fills and opens the panel, a game-over event sets the title, and
 * a score-added event reports the outcome of an upload. SubmitScore is the central path, and the
 * cancel and leaderboard buttons call it too. It validates the name, always saves the score
 * locally first, then uploads only when online. The isSubmitting flag and the disabled controls
 * hold from the upload call until the score-added event clears them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScoreSubmitUI : MonoBehaviour
{
    //inspector
    [Header("UI References")]
    [SerializeField] private GameObject submitPanel;
    [SerializeField] private TMP_InputField nameInputField;
    [SerializeField] private Button submitButton;
    [SerializeField] private Button cancelButton;
    [SerializeField] private Button leaderboardButton;

    [Header("UI TMPs")]
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI timeText;
    [SerializeField] private TextMeshProUGUI scoreText;
    [SerializeField] private TextMeshProUGUI messageText;

    //colors
    Color successColor, warningColor, errorColor;

    //Scoring
    private int minCharacterLimit;
    private int currentScore;
    private int currentStars;

    //player name
    private const string PLAYER_NAME_KEY = "LastPlayerName";

    // Track submission state
    private bool isSubmitting = false;

    private void Awake()
    {
        if (ColorPaletteManager.Instance != null)
        {
            successColor = ColorPaletteManager.Instance.CurrentPalette.successTextColor;
            warningColor = ColorPaletteManager.Instance.CurrentPalette.warningTextColor;
            errorColor = ColorPaletteManager.Instance.CurrentPalette.errorTextColor;
        }

        // Subscribing in Awake rather than Start means a result event raised before the first
        // frame still reaches this panel.
        SubscribeDependencies();
    }

    void Start()
    {
        // Setup button listeners
        submitButton.onClick.AddListener(SubmitScore);
        cancelButton.onClick.AddListener(CancelSubmit);
        leaderboardButton.onClick.AddListener(ShowLeaderboard);

        // Apply name length limits
        if (UGSLeaderboardService.Instance != null)
        {
            // The maximum is enforced by the input field itself, while the minimum has no field
            // setting and is checked by hand in SubmitScore.
            nameInputField.characterLimit = UGSLeaderboardService.Instance.maxNameLength;
            minCharacterLimit = UGSLeaderboardService.Instance.minNameLength;
        }


        //set scoreText color
        scoreText.color = successColor;
    }

    private void SubscribeDependencies()
    {
        EventBus.OnScoreAdded += OnScoreAdded;
        EventBus.OnSubmitResult += ShowSubmitPanel;
        EventBus.OnGameOver += HandleGameOver;

        // Listen for when user presses Enter in input field
        nameInputField.onSubmit.AddListener(OnNameInputSubmit);
    }

    private void UnsubscribeDependencies()
    {
        EventBus.OnScoreAdded -= OnScoreAdded;
        EventBus.OnSubmitResult -= ShowSubmitPanel;
        EventBus.OnGameOver -= HandleGameOver;

        // Stop listening for Enter in input field
        nameInputField.onSubmit.RemoveListener(OnNameInputSubmit);
    }


    /// <summary>
    /// Pressing Enter in the field takes the same path as the submit button, including the
    /// isSubmitting guard.
    /// </summary>
    private void OnNameInputSubmit(string value)
    {
        SubmitScore();
    }



    public void ShowSubmitPanel(int score, int timeSeconds, int stars)
    {
        currentScore = score;
        currentStars = stars;

        //Set text color and scores
        SetTextColor();
        scoreText.text = $"{score}";

        //time
        if (timeText != null)
            timeText.text = $"Time remained: {Mathf.Max(timeSeconds, 1)}s";


        // Load and display saved name
        string savedName = PlayerPrefs.GetString(PLAYER_NAME_KEY, "");
        nameInputField.text = savedName;

        // Show panel
        submitPanel.SetActive(true);

        //reset submitbutton
        submitButton.interactable = true;
        nameInputField.interactable = true;

        // Focusing the field on mobile would pop up the on-screen keyboard straight away, so it is
        // focused only on other platforms.
        if (!Application.isMobilePlatform)
        {
            nameInputField.ActivateInputField();
            nameInputField.Select();

        }
        else
        {
            nameInputField.DeactivateInputField();
        }

        //set caret
        nameInputField.caretPosition = savedName.Length;


        // Check internet MESSAGE
        if (!InternetManager.IsOnline)
        {
            ShowMessage("No internet. Score will be saved locally.", warningColor);
        }
        else
        {
            // Check if there are pending scores
            int pendingCount = ScorePersistence.GetPendingCount();
            if (pendingCount > 0)
            {
                ShowMessage($"You have {pendingCount} pending scores to submit.", warningColor);
            }
        }
    }

    private void HandleGameOver()
    {
        titleText.text = "GAME OVER";

        if (timeText != null)
            timeText.gameObject.SetActive(true);
    }
    private void SetTextColor()
    {
        // The threshold is inclusive: a score of 5 shows the success color and 4 shows the error
        // color.
        if (currentScore >= 5)
        {
            scoreText.faceColor = successColor;
        }
        else
        {
            scoreText.faceColor = errorColor;
        }
    }

    public void HideSubmitPanel()
    {
        submitPanel.SetActive(false);
        ClearMessage();
    }

    private void ClearMessage()
    {
        if (messageText != null)
            messageText.text = "";
    }

    public void SubmitScore()
    {
        if (isSubmitting) return;

        // Leading and trailing spaces are removed before both saving and validating, so "  Sam "
        // is stored and checked as "Sam".
        string playerName = nameInputField.text.Trim();

        //save raw name first cause if game closed it could lose name
        PlayerPrefs.SetString(PLAYER_NAME_KEY, playerName);
        PlayerPrefs.Save();

        // Validate name
        if (UGSLeaderboardService.Instance != null)
        {
            var validation = UGSLeaderboardService.Instance.CheckNameValidity(playerName);
            if (!validation.IsValid)
            {
                ShowMessage(validation.ErrorMessage, errorColor);
                return;
            }
        }

        // Use default name if empty
        if (string.IsNullOrEmpty(playerName))
        {
            if (UGSLeaderboardService.Instance != null)
                playerName = UGSLeaderboardService.Instance.defaultPlayerName;
            else
                playerName = "Player";
        }

        //check length
        if (playerName.Length < minCharacterLimit)
        {
            ShowMessage($"Name must be at least {minCharacterLimit} characters!", errorColor);
            return;
        }

        // Save score locally
        ScorePersistence.SaveScore(playerName, currentScore, currentStars);


        // Check if we have internet
        if (InternetManager.IsOnline)
        {
            // Submit directly to UGS
            isSubmitting = true;
            submitButton.interactable = false;
            nameInputField.interactable = false;

            ShowMessage("Submitting score...", warningColor);

            // Submit the current score directly (not best score)
            // Make sure UGS is initialized
            if (UGSLeaderboardService.Instance != null)
            {
                // The result arrives later through the score-added event, and OnScoreAdded
                // re-enables the controls.
                UGSLeaderboardService.Instance.AddScore(playerName, currentScore, currentStars);
            }
            else
            {
                ShowMessage("Leaderboard service unavailable!", errorColor);
                isSubmitting = false;
                submitButton.interactable = true;
                nameInputField.interactable = true;
            }
        }
        else
        {
            //serialization already saved the best score
            ShowMessage("No internet connection. Score saved locally and will be sent later.", successColor);


            //add some additional info if multiple scores are pending
            int pendingCount = ScorePersistence.GetPendingCount();
            if (pendingCount > 0)
            {
                // This replaces the message set just above whenever anything is pending, so only
                // one of the two texts is ever visible.
                ShowMessage($"Score saved. {pendingCount} score(s) waiting for internet connection.", successColor);
            }
        }
    }

    private void OnScoreAdded(bool success)
    {
        isSubmitting = false;
        submitButton.interactable = true;
        nameInputField.interactable = true;

        if (success)
        {
            ShowMessage("Score submitted successfully!", successColor);
            // The local best score is cleared only after a confirmed upload; on failure it stays
            // so it can be sent again.
            ScorePersistence.ClearBestScore();

            // Check for more pending scores after a delay
            StartCoroutine(CheckPendingScoresAfterDelay());
        }
        else
        {
            if (!InternetManager.IsOnline)
            {
                ShowMessage("No internet connection. Score saved locally. You will need to restart the app", errorColor);
            }
            else
            {
                ShowMessage("Failed to submit. Score saved locally and will be retried.", errorColor);
            }
            

            // Show pending info
            int pendingCount = ScorePersistence.GetPendingCount();
            if (pendingCount > 0)
            {
                // On failure the pending count goes only to the log, and the player sees just the
                // failure message above.
                Debug.Log($"Failed submission. {pendingCount} scores pending.");
            }
        }
    }

    System.Collections.IEnumerator CheckPendingScoresAfterDelay()
    {
        // The one-second wait keeps the success message visible before the pending count can
        // replace it.
        yield return new WaitForSeconds(1f);

        int pendingCount = ScorePersistence.GetPendingCount();
        if (pendingCount > 0)
        {
            ShowMessage($"Score submitted! {pendingCount} more score(s) pending.", successColor);
        }
    }

    private void CancelSubmit()
    {
        // Cancel tries a submission first; if that started an upload, the panel stays open until
        // it finishes.
        SubmitScore();

        // If still submitting, show message instead of closing
        if (isSubmitting)
        {
            ShowMessage("Submission in progress. Please wait.", warningColor);
            return;
        }

        HideSubmitPanel();
    }

    private void ShowLeaderboard()
    {
        // The submission attempt runs before the connectivity check, so the score is saved locally
        // even when the leaderboard cannot open.
        SubmitScore();

        // Check if we have internet
        if (!InternetManager.IsOnline)
        {
            ShowMessage("Cannot open leaderboard without internet connection!", errorColor);
            return;
        }

        // Check for pending scores that need submission
        int pendingCount = ScorePersistence.GetPendingCount();
        if (pendingCount > 0)
        {
            ShowMessage("Submitting pending scores before opening leaderboard...", warningColor);
            ScorePersistence.SubmitBestScore();
        }

        // Proceed to open leaderboard
        GameSceneManagerWrapper.Instance?.OpenLeaderboard();
    }

    private void ShowMessage(string message, Color color)
    {
        // Every message is silently dropped when no message text is assigned.
        if (messageText != null)
        {
            messageText.text = message;
            messageText.color = color;
        }
    }

    void OnDestroy()
    {
        UnsubscribeDependencies();

        // Clean up listeners
        submitButton.onClick.RemoveAllListeners();
        cancelButton.onClick.RemoveAllListeners();
        leaderboardButton.onClick.RemoveAllListeners();
    }

    // Retry submitting pending scores
    public void RetryPendingSubmissions()
    {
        if (!InternetManager.IsOnline)
        {
            ShowMessage("No internet connection. Cannot retry.", errorColor);
            return;
        }

        int pendingCount = ScorePersistence.GetPendingCount();
        if (pendingCount == 0)
        {
            ShowMessage("No pending scores to submit.", successColor);
            return;
        }

        ShowMessage($"Retrying submission of {pendingCount} pending scores...", warningColor);
        ScorePersistence.SubmitBestScore();
    }
}

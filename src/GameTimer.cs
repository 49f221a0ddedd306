/*
 * Runs a countdown shown as minutes:seconds in a TextMeshPro label. It starts on game start and
 * boss end events and stops on game over. Update lowers the time every frame and redraws only when
 * the whole-second value changes. At zero it clamps the time, stops, and raises the timer-end
 * event once. The label switches to the palette error color at three seconds or less and back to
 * white above that.
 */
using UnityEngine;
using TMPro;

public class GameTimer : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI timerText;
    /// <summary>
    /// Serialized, but Start overwrites it with the palette's error text color.
    /// </summary>
    [SerializeField] private Color endTimerColor;

    private float currentTime;
    private bool isRunning;
    private bool colorChanged;

    public float CurrentTime => currentTime;

    private void Start()
    {
        SubscribeDependencies();
        SetEndColor(ColorPaletteManager.Instance.CurrentPalette.errorTextColor);
    }

    private void Update()
    {
        if (!isRunning) return;

        // The check below compares the floor of the new time with the floor of the time before
        // this subtraction. For example, 10.02 minus 0.03 gives 9.99, so 9 differs from 10 and the
        // label redraws.
        currentTime -= Time.deltaTime;

        // Обновляем только если прошла полная секунда
        if (Mathf.FloorToInt(currentTime) != Mathf.FloorToInt(currentTime + Time.deltaTime))
        {
            UpdateTimeDisplay();
        }

        // Проверяем достижение нуля
        if (currentTime <= 0f)
        {
            // Clamping keeps the display from going negative, and clearing isRunning makes this
            // block run only once per countdown.
            currentTime = 0f;
            isRunning = false;
            UpdateTimeDisplay();
            EventBus.TriggerTimerEnd();
        }
    }

    private void SubscribeDependencies()
    {
        EventBus.OnGameStart += HandleGameStart;
        EventBus.OnGameOver += HandleGameOver;
        EventBus.OnBossEnd += HandleGameStart;
    }

    private void UnsubscribeDependencies()
    {
        EventBus.OnGameStart -= HandleGameStart;
        EventBus.OnGameOver -= HandleGameOver;
        EventBus.OnBossEnd -= HandleGameStart;
    }

    private void HandleGameStart()
    {
        GameManager gm = GameManager.Instance;
        // Each iteration adds five seconds, so a start_time of 60 at iteration 2 starts the timer
        // at 70.
        StartTimer(gm.config.start_time + gm.GetIteration() * 5.0f);
    }

    private void HandleGameOver()
    {
        StopTimer();
    }

    public void StartTimer(float time)
    {
        currentTime = time;
        isRunning = true;
        UpdateTimeDisplay();
    }

    private void StopTimer()
    {
        isRunning = false;
    }

    private void ResumeTimer()
    {
        if (currentTime > 0)
        {
            isRunning = true;
        }
    }

    private void UpdateTimeDisplay()
    {
        timerText.text = FormatTime(currentTime);
        if (currentTime <= 3f && !colorChanged)
        {
            colorChanged = true;
            timerText.color = endTimerColor;
        }
        else if (currentTime > 3f && colorChanged)
        {
            colorChanged = false;
            timerText.color = Color.white;
        }

        // The end label replaces 0:00 only after the countdown has actually stopped at zero.
        if (currentTime <= 0f && !isRunning)
        {
            timerText.text = "SUB TIME";
        }
    }

    private string FormatTime(float timeInSeconds)
    {
        int minutes = Mathf.FloorToInt(timeInSeconds / 60f);
        // For example, 75.4 seconds gives minutes 1 and seconds 15, shown as 1:15.
        int seconds = Mathf.FloorToInt(timeInSeconds % 60f);
        return $"{minutes}:{seconds:00}";
    }

    private void SetEndColor(Color endColor)
    {
        endTimerColor = endColor;
    }

    private void OnDestroy()
    {
        UnsubscribeDependencies();
    }
}

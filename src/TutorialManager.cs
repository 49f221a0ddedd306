/*
 * Changes the tutorial hint text as enemies are scored, keeping a running total of the scores
 * received. Each event runs every threshold check in ascending order, so the highest threshold
 * reached decides the text. Reaching 32 unsubscribes, which leaves the final text in place.
 */
using UnityEngine;
using TMPro;

public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Running sum of the scores from enemy events, compared against the thresholds from 1 to 32.
    /// </summary>
    private int counter = 0;

    [SerializeField] private TMP_Text textPanel;

    private void Start()
    {
        SubscribeDependencies();
        counter = 0;
        textPanel.text = "Your goal is to hit targets with a beam of light. LETS TRY!!!";
    }

    private void SubscribeDependencies()
    {
        EventBus.OnEnemyScored += HandleEnemyDeath;
    }

    private void UnsubscribeDependencies()
    {
        EventBus.OnEnemyScored -= HandleEnemyDeath;
    }

    private void HandleEnemyDeath(int score)
    {
        // Scores are added rather than counted, so a single event worth 5 passes the 1 and 4
        // thresholds at once and shows the message for 4.
        counter += score;

        if (counter >= 1)
        {
            textPanel.text = "Rotate: Move the outer circle\r\n\r\nDeform: 4 interactive dots on the lens";
            
        }

        if (counter >= 4)
        {
            textPanel.text = "The narrower the beam, the higher the DPS at the point";
        }

        if (counter >= 6)
        {
            textPanel.text = "Try focusing the beam with the lens";
            // Raised on every event while the total is 6 or more, not only when it first crosses
            // 6.
            EventBus.TriggerEnemyRegenStart();
        }

        if (counter >= 10)
        {
            textPanel.text = "Experiment with the shape — and remember, you can rotate the lens";
        }


        if (counter >= 12)
        {
            textPanel.text = "If you're done with the tutorial, press SKIP to start the game";
        }

        if (counter >= 16)
        {
            textPanel.text = "Hint: Regen HP only when you don't take damage.";
        }

        if (counter >= 18)
        {
            textPanel.text = "If you're done with the tutorial, press SKIP to start the game";
        }

        if (counter >= 20)
        {
            textPanel.text = "Hint: You can move points not only along the set axis (tangent adjustment)";
        }

        if (counter >= 22)
        {
            textPanel.text = "If you're done with the tutorial, press SKIP to start the game";
        }

        if (counter >= 26)
        {
            textPanel.text = "Did you know? Giant squids have the biggest eyes of any animal on Earth";
        }

        if (counter >= 28)
        {
            textPanel.text = "Press SKIP to start the game!";
        }

        if (counter >= 30)
        {
            textPanel.text = "Squids cheat: instead of adjusting the lens, they just move the eye. Try that in-game!";
        }

        if (counter >= 32)
        {
            textPanel.text = "PRESS SKIP !!!";
            // Unsubscribing stops later scores from changing the text past this message.
            UnsubscribeDependencies();
        }
    }

    private void OnDestroy()
    {
        UnsubscribeDependencies();
    }
}

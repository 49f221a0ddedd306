using UnityEngine;
using TMPro;

public class IterationText : MonoBehaviour
{
    TMP_Text text;
    void Start()
    {
        text = GetComponent<TMP_Text>();
        // Shows 0 before any iteration event arrives, so the label is never blank at scene start.
        SetIteration(0);
        EventBus.OnIterationUpdated += SetIteration;
    }

    void SetIteration(int iteration)
    {
        text.text = "Submarines defeated: " + iteration;
    }

    private void OnDestroy()
    {
        EventBus.OnIterationUpdated -= SetIteration;
    }
}

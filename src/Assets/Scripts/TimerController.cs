/*
 * Counts a time limit down each frame and shows it as minutes and seconds. Init arms the timer,
 * paused by default; Pause and Stop halt it. IsFinished is true only for a running, unpaused timer
 * at zero.
 */
using UnityEngine;
using TMPro;

public class TimerController : MonoBehaviour
{
    public TMP_Text timerText;

    float timeRemaining;
    bool running;
    bool paused;

    public void Init(float seconds, bool paused = true)
    {
        timeRemaining = seconds;
        this.paused = paused;
        running = true;
    }

    public void Pause(bool pause)
    {
        paused = pause;
    }

    public void Stop()
    {
        running = false;
    }

    public bool IsFinished()
    {
        return running && !paused && timeRemaining <= 0;
    }

    void Update()
    {
        if (running && !paused && timeRemaining > 0)
        {
            // Clamped at 0, so the counting stops there.
            timeRemaining = Mathf.Max(timeRemaining - Time.deltaTime, 0);
            UpdateDisplay();
        }
    }

    public void UpdateDisplay()
    {
        // Rounded up: 59.2 seconds shows 1:00 and 0.4 seconds shows 0:01.
        int seconds = Mathf.CeilToInt(timeRemaining);
        timerText.text = string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
    }

    public void ToggleShown(bool shown)
    {
        timerText.enabled = shown;
    }
}

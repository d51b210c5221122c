using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts a lesson down in game time and shows the time left as m:ss in its Text, e.g. 421 s
/// shows "7:01".
/// </summary>
public class ClockTimer : MonoBehaviour
{
    public Text text;

    private float timeLeft;
    private bool running;

    void Awake()
    {
        // Falls back to a Text on the same object when none is assigned.
        if (text == null)
        {
            text = GetComponent<Text>();
        }
    }

    public void StartTimer(float seconds)
    {
        timeLeft = seconds;
        running = true;
        ShowTime();
    }

    void Update()
    {
        if (!running)
        {
            return;
        }

        timeLeft = Mathf.Max(0f, timeLeft - Time.deltaTime);
        running = timeLeft > 0f;
        ShowTime();
    }

    private void ShowTime()
    {
        int seconds = Mathf.CeilToInt(timeLeft);
        text.text = string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
    }
}

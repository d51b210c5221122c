using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts a lesson down in game time and drains its Image's fillAmount from 1 to 0.
/// </summary>
public class FillTimerCircle : MonoBehaviour
{
    public Image image;

    private float duration;
    private float timeLeft;

    void Awake()
    {
        // Falls back to an Image on the same object when none is assigned.
        if (image == null)
        {
            image = GetComponent<Image>();
        }
    }

    public void StartTimer(float seconds)
    {
        duration = seconds;
        timeLeft = seconds;
        image.fillAmount = 1f;
    }

    void Update()
    {
        if (duration <= 0f)
        {
            return;
        }

        timeLeft = Mathf.Max(0f, timeLeft - Time.deltaTime);
        image.fillAmount = timeLeft / duration;
    }
}

/*
 * Exposes the Text on this object so SteerAssistant can show it until the engine starts; it is
 * filled on Awake and Reset when empty.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class StartEnginePanel : MonoBehaviour
{
    public UnityEngine.UI.Text text;

    void Awake()
    {
        if (text == null)
        {
            text = GetComponent<Text>();
        }
    }

    void Reset()
    {
        if (text == null)
        {
            text = GetComponent<Text>();
        }
    }
}

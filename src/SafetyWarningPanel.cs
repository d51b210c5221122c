using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Holds references only; its Start and Update do nothing.
/// </summary>
public class SafetyWarningPanel : MonoBehaviour
{
    public Image image;
    public Text safetyMessage;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

}

/*
 * Holds the Image on this object, found automatically on Awake when unassigned and in the editor's
 * Reset.
 */
using UnityEngine;
using UnityEngine.UI;

public class GreyOutPanel : MonoBehaviour
{
    public Image image;

    void Awake()
    {
        if (image == null)
        {
            image = GetComponent<Image>();
        }
    }

    void Reset()
    {
        image = GetComponent<Image>();
    }
}

/*
 * Lets code that has no MonoBehaviour of its own start coroutines on the scene's single instance.
 * That instance is assigned in Start, or looked up by a call made before then.
 */
using UnityEngine;
using System.Collections;

public class CoroutineManager : MonoBehaviour
{
    public static CoroutineManager instance;

    // Use this for initialization
    void Start()
    {
        instance = this;
    }

    public static void StartChildCoroutine(IEnumerator coroutineMethod)
    {
        if (instance == null)
            instance = FindObjectOfType<CoroutineManager>();
        instance.StartCoroutine(coroutineMethod);
    }

    // Update is called once per frame
    void Update()
    {

    }
}

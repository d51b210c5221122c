/*
 * Lets code that has no MonoBehaviour of its own start coroutines on the scene's single instance.
 * That instance is assigned only in Start, so any call made before then finds it null.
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
        instance.StartCoroutine(coroutineMethod);
    }

    // Update is called once per frame
    void Update()
    {

    }
}

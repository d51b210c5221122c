/*
 * Loads the scene's level content from an asset bundle before play starts. Start pauses audio and
 * sets the introduction flag; for a scene whose name contains "oefenterrein" it marks the level
 * loaded at once. Otherwise DownloadAndCache fetches the bundle through Unity's cache keyed by
 * version, instantiates each GameObject asset not already in the scene, unloads the bundle and, when
 * it held assets, sets DataManager.LevelLoaded and resumes audio. Update keeps the feedback text
 * empty once the level is loaded.
 */
using System;
using System.IO;
using AssetBundles;
using PellaTor;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

[DisallowMultipleComponent]
public class DownloadAssetBundle : MonoBehaviour
{
    public string BundleURL;
    /// <summary>
    /// Cache key together with the URL: the same version loads from the cache, a different one
    /// downloads again.
    /// </summary>
    public int version;

    [SerializeField]
    private Text downloadingFeedback;

    private bool screenHasFocus;

    private void Start()
    {
        AudioListener.pause = true;

        string sceneName = SceneManager.GetActiveScene().name.ToLowerInvariant();
        // True only when the player is a PlayerBusScript and the lowercased scene name contains
        // "introductie", so the case of the name does not matter.
        DataManager.IntroductionLevel = Player.Instance is PlayerBusScript && sceneName.Contains("introductie");
        
        //Oefenterrein
        if (sceneName.Contains("oefenterrein"))
        {
            downloadingFeedback.text = string.Empty;
            DataManager.LevelLoaded = true;
            AudioListener.pause = false;
        }
        else
        {
            StartCoroutine(DownloadAndCache());
        }
    }

    private void OnApplicationFocus(bool focusStatus)
    {
        screenHasFocus = focusStatus;
    }

    /// <summary>
    /// Until the level is loaded the text is left alone; afterwards it is kept empty every frame.
    /// </summary>
    private void Update()
    {
        if (!DataManager.LevelLoaded)
        {
            return;
        }
        
        if (!screenHasFocus)
        {
            downloadingFeedback.text = string.Empty;
            return;
        }

        downloadingFeedback.text = string.Empty;
    }

    private IEnumerator DownloadAndCache()
    {
        // Wait for the Caching system to be ready
        while (!Caching.ready)
        {
            yield return null;
        }

        // Load the AssetBundle file from Cache if it exists with the same version or download and store it in the cache
        var url = BundleURL;

        //UnityEditor debug settings
        if (Application.isEditor)
        {
            // In the editor the cache is wiped each run and the bundle is read from the local
            // build folder, keeping only the part of BundleURL after its last slash, e.g.
            // "levels/city" gives "city".
            Caching.CleanCache();
            string dataPath = Application.dataPath.Replace("/Assets", string.Empty);
            int index = BundleURL.LastIndexOf('/');
            string bundle = BundleURL;
            if (index >= 0)
            {
                bundle = BundleURL.Substring(index + 1);
            }
            url = string.Format("file:///{0}/Builds/{1}/{2}/{3}", dataPath, Utility.GetPlatformName(), "AssetBundles", bundle);
        }
        else
        {
            // Outside the editor the URL is built from ApplicationHandler's scheme, host and
            // directory, with "./" removed from BundleURL so it joins as a relative path.
            var path = string.Format("{0}://{1}/{2}", ApplicationHandler.Scheme, ApplicationHandler.Host, ApplicationHandler.Directory);
            url = Path.Combine(path, BundleURL.Replace("./", string.Empty));
        }

#pragma warning disable 618
        using (var www = WWW.LoadFromCacheOrDownload(url, version))
#pragma warning restore 618
        {
            downloadingFeedback.text = "Downloaden...\nDe applicatie moet eerst geladen zijn voordat je kan starten.";
            yield return www;
            if (www.error != null)
            {
                downloadingFeedback.text = "Downloaden niet gelukt!";
            }
            else if (www.isDone)
            {
                // 7 * 24 * 3600 is 604800 seconds, one week of disuse before a cached bundle may
                // be removed.
                Caching.expirationDelay = 7 * 24 * 3600; //1 week;

                downloadingFeedback.text = "Downloaden voltooid, level wordt geladen...\nDe applicatie moet eerst geladen zijn voordat je kan starten.";

                // Load and retrieve the AssetBundle
                var bundle = www.assetBundle;

                // Load the content of the AssetBundle
                var request = bundle.LoadAllAssetsAsync();
                yield return request;

                var numberOfAssets = 0;

                // The counter is declared outside the loop so it still holds the asset count
                // afterwards; assets that are not GameObjects set the failure text but do not stop
                // the loop.
                for (numberOfAssets = 0; numberOfAssets < request.allAssets.Length; numberOfAssets++)
                {
                    var prefab = request.allAssets[numberOfAssets] as GameObject;

                    if (prefab == null)
                    {
                        downloadingFeedback.text = "Laden van level is niet gelukt!";
                    }
                    else
                    {
                        // An object with the same name already in the scene is left alone, so
                        // loading twice makes no duplicates; new copies get "AssetBundle" in place
                        // of "Clone" in their name.
                        if (GameObject.Find(prefab.name) != null)
                        {
                            continue;
                        }

                        var go = Instantiate(prefab);
                        go.name = go.name.Replace("Clone", "AssetBundle");
                    }
                }

                if (numberOfAssets == 0)
                {
                    downloadingFeedback.text = "Laden van level is niet gelukt! Geen assets geladen.";
                }
                else
                {
                    // A bundle with assets clears the feedback and marks the level loaded.
                    downloadingFeedback.text = string.Empty;
                    DataManager.LevelLoaded = true;
                    AudioListener.pause = false;
                }

                // Unload everything loaded from the AssetBundle.
                bundle.Unload(false);
                bundle = null;
                
            }
        }
    }

    /// <summary>
    /// Waits until two seconds after startup, averages 1 over the frame time across 100 frames, and
    /// reports below 20 as false to the hosting page, otherwise sets FullScreen and reports true;
    /// e.g. steady 0.04 s frames average 25.
    /// </summary>
    private IEnumerator PerformanceCheck()
    {
        int i = 0;
        float accum = 0;
        while (Time.realtimeSinceStartup < 2)
        {
            yield return null;
        }
        float previousTime = Time.realtimeSinceStartup;
        yield return null;

        while (i < 100)
        {
            accum += (1 / (Time.realtimeSinceStartup - previousTime));
            previousTime = Time.realtimeSinceStartup;
            yield return null;
            i++;
        }
        accum /= 100;

        if (accum < 20)
        {
            try
            {
                Application.ExternalCall("isPerformanceOK", false);
            }
            catch (Exception exc)
            {
                Debug.LogWarning(exc.Message);
            }
        }
        else
        {
            DataManager.Instance.FullScreen = true;

            try
            {
                Application.ExternalCall("isPerformanceOK", true);
            }
            catch (Exception exc)
            {
                Debug.LogWarning(exc.Message);
            }
        }
    }

}

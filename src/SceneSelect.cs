/*
 * Draws one immediate-mode button per scene name and, on a click, downloads the matching asset
 * bundle and then loads that scene. The buttons stack downward from Topleft. The bundle is fetched
 * through the WWW cache keyed by version, and status text goes to Text. The scene is loaded by the
 * name at the same index, so Scenes must list its names in the order of loadScene's cases.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneSelect : MonoBehaviour
{
    public string[] Scenes;
    public Vector2 Topleft;
    public float ButtonHeight;
    public float ButtonWidth;
    public string AssetName;
    public int version;

    public Text Text;

    bool loaded;
    AssetBundle assetBundle;

    void OnGUI()
    {
        for (int i = 0; i < Scenes.Length; i++)
        {
            // Example: Topleft (10, 20) and ButtonHeight 30 put the third button (i = 2) at y 80.
            if (GUI.Button(new Rect(Topleft.x, Topleft.y + ButtonHeight * i, ButtonWidth, ButtonHeight), Scenes[i]))
            {
                loadScene(i);
            }
        }
    }

    public void loadScene(int index)
    {
        string url = string.Empty;
        switch (index)
        {
            case 0:
                url = "./AssetBundles/vitaliteit";
                break;
            case 1:
                url = "./AssetBundles/afleiding";
                break;
            case 2:
                url = "./AssetBundles/gevaarherkenning";
                break;
        }

        StartCoroutine(DownloadAndCache(index, url));
    }

    IEnumerator DownloadAndCache(int index, string url)
    {
        // With the same version number a cached copy is reused; a different version downloads
        // again.
        WWW www = WWW.LoadFromCacheOrDownload(url, version);

        Text.text = "Downloading...";

        yield return www;

        // On an error the message is shown and no scene is loaded.
        if (!string.IsNullOrEmpty(www.error))
        {
            Text.text = www.error;
            yield return null;
        }
        else if (www.isDone)
        {
            Text.text = "Downloading... Done!";
            loaded = true;

            // Any assets in bundle won't wake up until the scene has
            // swapped. So we can't do anything with it here.
            AssetBundle bundle = www.assetBundle;

            Text.text = "Loading scene...";
            SceneManager.LoadScene(Scenes[index]);
        }
        // The request is released; the bundle it loaded stays loaded.
        www.Dispose();
    }
}

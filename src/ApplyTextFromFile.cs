using UnityEngine;
using UnityEngine.UI;

using System.IO;
using System.Collections;
using System.Text;
using PellaTor;

public class ApplyTextFromFile : MonoBehaviour
{
    [SerializeField] private Text _component;
    [SerializeField] private string _url = "./text/info.txt";

    private string _text = string.Empty;

    private void Awake()
    {
#if UNITY_WEBGL
        _url = _url.Replace("./text/", string.Format("{0}://{1}/{2}/text/{3}/",
                                                     ApplicationHandler.Scheme,
                                                     ApplicationHandler.Host,
                                                     ApplicationHandler.Directory,
                                                     ApplicationHandler.SceneName));
#endif
    }

    // Use this for initialization
    void OnEnable()
    {
        if (string.IsNullOrEmpty(_text))
        { StartCoroutine(ReadFromFile(_url)); }
        else
        { ApplyText(); }
    }

    private void Reset()
    {
        if (_component == null)
        { _component = GetComponent<Text>(); }
    }

    public void ApplyText()
    {
        if (_component != null && !string.IsNullOrEmpty(_text))
        {
            if (_component.text.Length != _text.Length || !_component.text.Equals(_text))
            { _component.text = _text; }
        }
    }

    IEnumerator ReadFromFile(string url)
    {
        using (var www = new WWW(url))
        {
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogErrorFormat("ApplyTextFromFile WWW error: {0}", www.error);
                yield break;
            }

            if (www.isDone)
            {
                var utf8WithoutBom = new System.Text.UTF8Encoding(false);
                _text = utf8WithoutBom.GetString(www.bytes);
                ApplyText();
            }
        }
    }
}

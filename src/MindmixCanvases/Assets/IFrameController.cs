/*
 * Holds settings for an embedded web page and manages the single web view canvas that shows it.
 * SetIFrameSettings records every request as the latest one; closed settings destroy the canvas,
 * and open ones either load the URL into the existing view or create a new view. While a view is
 * being created, later requests are only recorded, and once initialization completes the latest
 * request is applied again, so the last request made during loading wins.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using Debug = UnityEngine.Debug;
using Vuplex.WebView;

[System.Serializable]
public class IFrameSettings
{
    public bool open;
    public string url;

    public IFrameSettings()
    {

        url = "start-page.example";
        open = false;
    }

    public IFrameSettings(string s, bool open)
    {
        url = s;
        this.open = open;
    }

}

public class IFrameController : MonoBehaviour
{
    public static IFrameController instance;
    CanvasWebViewPrefab viewPrefab;
    public CanvasWebViewPrefab viewResource;
    bool ready;
    bool loading;
    /// <summary>
    /// The most recent request, reapplied by MakeNewCanvas after the view finishes initializing.
    /// </summary>
    IFrameSettings latestSettings;

    void Awake()
    {

    }

    void Start()
    {
        instance = this;
        SetIFrameSettings(new IFrameSettings("start-page.example", false));
        ready = true;
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Requests made before Start has run are dropped instead of applied.
    /// </summary>
    public void MaybeSetIFrameSettings(IFrameSettings s)
    {
        if (ready)
        {
            SetIFrameSettings(s);
        }

        return;
    }

    public void SetIFrameSettings(IFrameSettings s)
    {
        Debug.Log(s);
        latestSettings = s;
        if (!s.open)
        {
            CloseCanvas(s);
            return;
        }

        // While a view is initializing, the request is only recorded in latestSettings.
        if (!loading)
        {
            Debug.Log("Opening");
            if (viewPrefab == null)
            {
                Debug.Log("2");
                MakeNewCanvas(s);

            }

            else
            {
                print("Made canvas; making iframe");
                LoadUrl(s.url);

            }
        }

    }

    public void LoadUrl(string url)
    {
        viewPrefab.WebView.LoadUrl(url);
    }

    public void CloseCanvas(IFrameSettings s)
    {
        if (viewPrefab != null)
        {
            Destroy(viewPrefab.gameObject);
        }
    }

    public async void MakeNewCanvas(IFrameSettings s)
    {

        loading = true;

        CloseCanvas(s);

        viewPrefab = Instantiate(viewResource, instance.transform);


        await viewPrefab.WaitUntilInitialized();

        loading = false;

        // Reapplies the newest request rather than s, in case the settings changed while the view
        // was loading.
        SetIFrameSettings(latestSettings);
    }
}

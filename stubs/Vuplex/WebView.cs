// Stand-in for the Vuplex web view (Vuplex.WebView): a canvas web view that records and logs the URLs it loads.
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    public interface IWebView
    {
        string Url { get; }
        void LoadUrl(string url);
    }

    public class CanvasWebViewPrefab : MonoBehaviour
    {
        class RecordingWebView : IWebView
        {
            public string Url { get; private set; }

            public void LoadUrl(string url)
            {
                Url = url;
                Debug.Log("Web view loads " + url);
            }
        }

        public IWebView WebView { get; } = new RecordingWebView();

        public Task WaitUntilInitialized()
        {
            return Task.CompletedTask;
        }
    }
}

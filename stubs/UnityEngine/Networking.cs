// Stand-in for Unity's web requests (UnityEngine.Networking): real HTTP through HttpClient, awaited by coroutines.
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UploadHandlerRaw
    {
        internal readonly byte[] data;

        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient();
        readonly string url;
        readonly string method;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public DownloadHandler downloadHandler;
        public UploadHandlerRaw uploadHandler;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, "PUT") { uploadHandler = new UploadHandlerRaw(bodyData), downloadHandler = new DownloadHandlerBuffer() };
        }

        public static byte[] SerializeSimpleForm(Dictionary<string, string> formFields)
        {
            return new FormUrlEncodedContent(formFields).ReadAsByteArrayAsync().Result;
        }

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation();
            // The request runs on a thread-pool task, which writes responseCode, the download
            // text, result, error and finally isDone from that thread while frames go on; Unity
            // updates these on the main thread between frames instead.
            Task.Run(async () =>
            {
                try
                {
                    HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url);
                    if (method != "GET")
                        request.Content = new ByteArrayContent(uploadHandler?.data ?? new byte[0]);
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                            request.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    HttpResponseMessage response = await client.SendAsync(request);
                    responseCode = (long)response.StatusCode;
                    string text = await response.Content.ReadAsStringAsync();
                    if (downloadHandler != null)
                        downloadHandler.text = text;
                    result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                    error = response.IsSuccessStatusCode ? null : $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                }
                catch (System.Exception e)
                {
                    result = Result.ConnectionError;
                    error = e.Message;
                }
                operation.isDone = true;
            });
            return operation;
        }
    }
}

/*
 * Talks to a remote HTTP API for session data. Init sets the endpoint and the environment, then
 * downloads the session settings and POSTs for a results record id, which UploadGameState later
 * writes to. Each request runs as a coroutine, so the two started by Init finish in no fixed
 * order, and their callbacks, SetQuestionSet and SetResultID, update shared fields when they
 * arrive. Settings are stored as a JSON string under a form field named "setting", which is why
 * SetQuestionSet decodes twice. On the server, the loaded settings become a PageQueue handed to
 * the scene's GameStateInterface.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;
using System.Linq;
using Mirror;
using Newtonsoft.Json;



public class DatabaseAccessor : NetworkBehaviour
{
    /// <summary>
    /// Current session settings; SetQuestionSet replaces them, and every game-state upload includes
    /// them.
    /// </summary>
    public SessionSettings qSet = new SessionSettings();

    public User user;

    public bool hasLoggedUsername = false;


    FixedTimeCheckIn fixedCheckIn = new FixedTimeCheckIn();

    public bool ready = false;
    public string env;
    /// <summary>
    /// Static, so the header value and base address set in Init are shared by all instances and
    /// used by every request coroutine. Requests need Init to have run first.
    /// </summary>
    static string XRoomServiceHostKey = "";
    static string API_URL = "";
    public List<string> items;
    public List<Question> questions;
    int questionID = 0;
    /// <summary>
    /// Record id for results uploads; it stays 0 until the POST started by UpdateResultIDReference
    /// returns an id.
    /// </summary>
    int resultsID = 0;
    public Question currentQuestion;

    [SerializeField]
    bool isModerator;
    /// <summary>
    /// When the apiURL environment variable is set, it overrides the built-in base address.
    /// DontDestroyOnLoad keeps this object, and the coroutines it runs, across scene loads.
    /// </summary>
    public void Init()
    {

        XRoomServiceHostKey = "YOUR_HOST_KEY";
        API_URL = "https://api.service.example/api/v1_r1";
        API_URL = System.Environment.GetEnvironmentVariable("apiURL") ?? API_URL;

        Debug.Log("Starting Database");
        env = NetworkSettings.instance.env;
        ConnectToFirebase();
        DontDestroyOnLoad(this);
    }

    void Update()
    {
    }




    void ConnectToFirebase()
    {

        try
        {
            GetQuestionSet();
        }
        catch (System.Exception e)
        {
            Debug.LogError($"{e}, Error Getting Questions");
        }
        // Both requests start right away; neither waits for the other.
        UpdateResultIDReference();
    }


    private void SetResultID(int r)
    {
        resultsID = r;
        Debug.Log(string.Format("Results ID is now: {0}", resultsID));
    }


    public void UploadQuestionSet(SessionSettings questionSet)
    {
        string jsonString = JsonUtility.ToJson(questionSet);

        Debug.Log("Adding question object data: " + jsonString);


        // The body is a form whose "setting" field holds the JSON, the same field SetQuestionSet
        // reads back. The context id picks the record by environment.
        StartCoroutine(PutRequest(string.Format("{0}/mindmixer_settings/{1}/", API_URL, GetContextID()), jsonString, "setting"));

        Debug.Log("Finsihed Upload Question Set");
    }

    /// <summary>
    /// Maps the environment to a record id: "PROD" gives 5, "PROD2" gives 4, and anything else,
    /// null included, gives 6.
    /// </summary>
    public int GetContextID()
    {
        if (env == "PROD")
            return 5;
        else if (env == "PROD2")
            return 4;
        return 6;
    }
    public void UploadGameState(List<QuestionResponse> qResponses, List<ConfidenceResponse> confResponses, List<AggregationLogEntry> aggregationLog, string sessionID)
    {

        Debug.Log("Pushing to STAGING");

        Dictionary<string, string> data = new Dictionary<string, string>();

        data["Session"] = JsonUtility.ToJson(qSet);
        data["QuestionResponses"] = JsonConvert.SerializeObject(qResponses);
        data["ConfidenceResponses"] = JsonConvert.SerializeObject(confResponses);
        data["AggregationLog"] = JsonConvert.SerializeObject(aggregationLog);

        Dictionary<string, object> dataObj = new Dictionary<string, object>();
        dataObj["Session"] = qSet;
        dataObj["QuestionResponses"] = qResponses;
        dataObj["ConfidenceResponses"] = confResponses;
        dataObj["AggregationLog"] = aggregationLog;


        // The nested objects are serialized in one pass, so the body is a single JSON object with
        // the keys Session, QuestionResponses, ConfidenceResponses and AggregationLog.
        string jsonString = JsonConvert.SerializeObject(dataObj);




        Debug.Log("Going to upload to " + resultsID);



        // Writes to whatever resultsID holds now; if this runs before SetResultID, that id is 0.
        StartCoroutine(PutRequest(string.Format("{0}/mindmixer_results/{1}/", API_URL, resultsID), jsonString, "result"));

        Debug.Log("Finsihed Upload Question Set");
    }

    /// <summary>
    /// Joins pairs as "key":value with the values left unquoted: keys a and b with values 1 and 2
    /// give {"a":1, "b":2}.
    /// </summary>
    public string GetString<K, V>(IDictionary<K, V> dict)
    {
        var items = from kvp in dict
                    select "\"" + kvp.Key + "\":" + kvp.Value;
        return "{" + string.Join(", ", items) + "}";
    }

    public void UpdateResultIDReference()
    {
        Debug.Log("Pushing new results ID");
        // Posts the body NONE; the id in the reply becomes resultsID through SetResultID.
        StartCoroutine(PushRequest(API_URL + "/mindmixer_results/?result=NONE", "NONE", SetResultID));

    }


    void SetQuestionSet(string result)
    {
        Debug.Log("Received Questions: " + result);

        // The reply is a JSON object whose "setting" value is itself a JSON string, so it is
        // decoded twice. An empty question list makes the index-0 accesses below throw.
        Dictionary<string, string> data = JsonConvert.DeserializeObject<Dictionary<string, string>>(result);
        qSet = JsonConvert.DeserializeObject<SessionSettings>(data["setting"]);

        Debug.Log(string.Format("Received Q set: {0} questions", qSet.questions.Count));
        Debug.Log(string.Format("Received Q set: {0} questions", qSet.questions));
        Debug.Log(string.Format("Received Q set: {0} questions", qSet.questions[0].settings.text));
        Debug.Log(string.Format("Received Q set: {0} questions", qSet));

        PageQueue q = new PageQueue(qSet);

        questionID = 0;
        currentQuestion = qSet.questions[questionID];
        Debug.Log(string.Format("Loaded Question: {0}", currentQuestion));

        // Only the server instance passes the queue on. GameStateInterface is found by the name
        // Unity gives an instantiated clone.
        if (isServer)
        {
            Debug.Log("Trying to set question queue");
            GameObject.Find("GameStateInterface(Clone)").GetComponent<GameStateInterface>().SetQuestionQueue(q);
            Debug.Log("Set Question in GameStateInterface");
        }



    }
    public void GetQuestionSet()
    {
        string uri = string.Format("{0}/mindmixer_settings/{1}/", API_URL, GetContextID());
        Debug.Log("Requesting Question set from: " + uri);
        StartCoroutine(GetRequest(uri, SetQuestionSet));
    }







    IEnumerator PutRequest(string url, string json, string argument)
    {
        Debug.Log("Uploading to URL: " + url + ", " + json.Substring(0, Mathf.Min(10, json.Length)));

        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add(argument, json);

        // Form encoding turns the single field into argument=url-encoded JSON, matching the
        // Content-Type set below.
        byte[] postData = UnityWebRequest.SerializeSimpleForm(data);

        // UnityWebRequest.Put sends these bytes as the raw PUT body.
        UnityWebRequest www = UnityWebRequest.Put(url, postData);
        www.SetRequestHeader("X-RoomService-Host-Key", XRoomServiceHostKey);
        www.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");

        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError(www.error);
        }
        else
        {
            string responseText = www.downloadHandler.text;
            Debug.Log("Upload complete! " + responseText.Substring(0, Mathf.Min(10, responseText.Length)));
        }

    }

    IEnumerator PushRequest(string url, string json, System.Action<int> callback)
    {
        Debug.Log("Uploading to URL: " + url + ", " + json);


        UnityWebRequest uwr = new UnityWebRequest(url, "POST");


        Encoding encoding = new UTF8Encoding();
        uwr.uploadHandler = new UploadHandlerRaw(encoding.GetBytes(json));
        // https://docs.unity3d.com/ScriptReference/Networking.DownloadHandlerBuffer.html
        uwr.downloadHandler = new DownloadHandlerBuffer();
        uwr.SetRequestHeader("Content-Type", "application/json");
        uwr.SetRequestHeader("X-RoomService-Host-Key", XRoomServiceHostKey);

        // Send the request then wait here until it returns
        yield return uwr.SendWebRequest();

        if (uwr.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Error While Sending: " + uwr.error);
        }
        else
        {
            Debug.Log("Received: " + uwr.downloadHandler.text);
            try
            {
                // Expects a JSON object with an "id" field. A missing field or a non-integer value
                // lands in the catch, and the callback is not called.
                Dictionary<string, string> data = JsonConvert.DeserializeObject<Dictionary<string, string>>(uwr.downloadHandler.text);
                callback(int.Parse(data["id"]));
            }
            catch
            {
                Debug.LogError("Failed to parse result");
            }
        }
    }

    IEnumerator GetRequest(string uri, System.Action<string> callback)
    {
        Debug.Log("Making Get Request " + uri);
        UnityWebRequest uwr = new UnityWebRequest(uri, "GET");
        uwr.downloadHandler = new DownloadHandlerBuffer();
        uwr.SetRequestHeader("X-RoomService-Host-Key", XRoomServiceHostKey);

        yield return uwr.SendWebRequest();

        // The last '/'-separated segment of the address labels the log lines.
        string[] pages = uri.Split('/');
        int page = pages.Length - 1;

        switch (uwr.result)
        {
            case UnityWebRequest.Result.ConnectionError:
            case UnityWebRequest.Result.DataProcessingError:
                Debug.LogError(pages[page] + ": Error: " + uwr.error);
                break;
            case UnityWebRequest.Result.ProtocolError:
                Debug.LogError(pages[page] + ": HTTP Error: " + uwr.error);
                break;
            case UnityWebRequest.Result.Success:
                Debug.Log(pages[page] + ":" + "\nReceived: " + uwr.downloadHandler.text);
                // The callback runs only on success; the error cases are just logged.
                callback(uwr.downloadHandler.text);
                break;
        }

        Debug.Log("FINISHED Get Request");
    }
}

[System.Serializable]
public class User
{
    public string uniqueID;
    public string username = "";
    public long loginTime;
    public string urlParams;

    public List<string> logs = new List<string>();
    public string ipAddress;



    public void AssignUniqueID(Mirror.NetworkManager network = null)
    {
        // Random id over the int range, where the int overload's maximum is exclusive. loginTime
        // is the current time as a UTC Windows file time, counted in 100-nanosecond ticks since
        // 1601.
        uniqueID = (Random.Range(int.MinValue, int.MaxValue)).ToString();
        loginTime = System.DateTime.Now.ToFileTimeUtc();

        if (Application.absoluteURL.IndexOf("?") != -1)
            urlParams = Application.absoluteURL.Split("?"[0])[1];
        else
            urlParams = "";
    }

    public void AddLog(string s)
    {
        // Caps the list at 26 entries. At 26 the oldest entry is dropped before adding; at 25
        // nothing is dropped.
        if (logs.Count > 25)
            logs.RemoveAt(0);
        logs.Add(s);
    }
}

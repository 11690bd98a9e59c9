/*
 * Shared scaffolding for the MindMix tests. Harness owns one run's results service, its temporary
 * data folder and the scene. It drives frames either a fixed number of times or until a condition
 * holds, and a wall-clock timeout fails the test. Participant builds on it to log in the local
 * player, begin pages, send pointer events straight to objects and add simulated participants on
 * the server side. A test creates a Harness in a using block, starts a scene, then alternates
 * actions with Frames or RunUntil so coroutines, web requests and network messages get processed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// A MindMix run for one test: the results service stand-in in-process on a free loopback port, with the
// session stored as its settings, and the engine's frames run by the test.
public sealed class Harness : IDisposable
{
    /// <summary>
    /// The constructor writes the session under this settings id, and tests read the same file back
    /// after an upload.
    /// </summary>
    public const string SettingsId = "4";
    readonly WebApplication service;
    /// <summary>
    /// A fresh folder per Harness under the temp path, so runs never share records; Dispose deletes
    /// it with everything in it.
    /// </summary>
    public readonly string Data = Path.Combine(Path.GetTempPath(), "mindmix-" + Guid.NewGuid());
    public readonly string ApiUrl;

    public Harness(SessionSettings session = null)
    {
        Scene.Reset();
        // Port 0 lets the system pick a free port, and --data makes Build create the settings and
        // results subfolders inside Data, which is why the session file can be written below
        // without creating folders.
        service = ResultsService.Build(new[] { "--urls", "http://127.0.0.1:0", "--data", Data, "--Logging:LogLevel:Default=Warning" });
        // Blocks until the server is listening, so Urls on the next line holds the bound address
        // with its real port rather than port 0.
        Task.Run(() => service.StartAsync()).Wait();
        ApiUrl = service.Urls.First() + "/api/v1_r1";
        // The service address is handed on through the apiURL variable; buildEnvironment is
        // cleared so a value set elsewhere does not carry into this run.
        Environment.SetEnvironmentVariable("apiURL", ApiUrl);
        Environment.SetEnvironmentVariable("buildEnvironment", null);
        // Without a session no settings record exists, and the service answers a read of this id
        // with NotFound.
        if (session != null)
            File.WriteAllText(Path.Combine(Data, "settings", SettingsId + ".json"), JsonConvert.SerializeObject(session));
    }

    public void Dispose()
    {
        Scene.Reset();
        Task.Run(() => service.StopAsync()).Wait();
        // The recursive delete removes the settings and results records the run wrote.
        Directory.Delete(Data, true);
    }

    // Two questions: the first with two rounds, the second with a media page and one round.
    public static SessionSettings Session(FollowUpQuestionType followUp = FollowUpQuestionType.none, int responsesPerRound = 1)
    {
        SessionSettings session = new SessionSettings { followUpQuestion = followUp, responsesPerRound = responsesPerRound };
        // Five items here: the ranking tests drag tile 4, and the rank counter is indexed in
        // blocks of five.
        session.questions.Add(Question("Rank these fruits", 2, "", "Apple", "Banana", "Cherry", "Mango", "Pear"));
        session.questions.Add(Question("Rank these ways to travel", 1, "https://media.example/clip", "Bicycle", "Bus", "Car", "Train"));
        return session;
    }

    public static Question Question(string text, int rounds, string url, params string[] items)
    {
        // Items become the objects list in the order given.
        return new Question { settings = new QuestionSettings { text = text, rounds = rounds, iFrameURL = url, objects = items.ToList() } };
    }

    public string Get(string path)
    {
        // Path is relative to ApiUrl, for example "mindmixer_settings/4/"; GetStringAsync throws
        // on a non-success status, so a missing record fails the calling test.
        return Task.Run(() => new HttpClient().GetStringAsync(ApiUrl + "/" + path)).Result;
    }

    // The results record's parts as JSON, or null while it holds none.
    public Dictionary<string, string> Results(int id)
    {
        try
        {
            // Reads the file directly rather than through the service, then turns each top-level
            // value back into JSON text, so a string value comes back quoted, for example abc as
            // "abc" with its quotes.
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(Path.Combine(Data, "results", id + ".json")))
                .ToDictionary(p => p.Key, p => JsonConvert.SerializeObject(p.Value));
        }
        catch (Exception)
        {
            // A missing file, a file still being written or one whose contents are not a JSON
            // object all give null, so tests can poll until the record appears.
            return null;
        }
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            // Each frame advances game time by exactly 1/60 s whatever the wall clock does, so 60
            // frames move timers on one second; RunFrame comes before Scenes.Update, as in the
            // example's main loop.
            Scene.RunFrame(1 / 60f);
            Scenes.Update();
        }
    }

    // Runs frames, a little slower than real time allows, until the condition holds.
    public static void RunUntil(Func<bool> condition, string what, double seconds = 30)
    {
        Stopwatch clock = Stopwatch.StartNew();
        // The condition is checked before any frame runs, so if it already holds no frame runs.
        while (!condition())
        {
            // The timeout is wall-clock seconds, default 30, not game time; on failure the message
            // names what was awaited.
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out waiting for: " + what);
            Frames(1);
            // The short sleep leaves time for the service and for web requests running on other
            // threads.
            System.Threading.Thread.Sleep(1);
        }
    }

    /// <summary>
    /// Null until the scene's game state exists; StartScene waits for it.
    /// </summary>
    public static GameStateInterface GameState { get { return GameStateInterface.instance; } }

    public static T Find<T>(string name) where T : Component
    {
        return GameObject.Find(name).GetComponent<T>();
    }

    public static void StartScene(string mode)
    {
        Scenes.Build(mode);
        // Waits until the client scene is built, the game state exists and at least one page's
        // settings have arrived from the server.
        RunUntil(() => Scenes.ClientSceneBuilt && GameState != null && GameState.pageSettings.Count > 0, "the server's question set");
    }
}

// A participant's hands: logging in, what the page animations and buttons call, pointer drags, and other
// participants, who are server-side connections with their own inactive Player.
public static class Participant
{
    public static FlipChartController Login()
    {
        Harness.StartScene("participant");
        TitleController title = Harness.Find<TitleController>("Title");
        // The username can only be submitted once the local player exists.
        Harness.RunUntil(() => Harness.GameState.localPlayer != null, "the local player");
        // Tests later pick this participant's entries by the name Ana.
        title.GetComponentInChildren<InputField>().text = "Ana";
        title.OnSubmitUsername();
        // Submitting is complete once the flip chart has been given its player.
        Harness.RunUntil(() => title.flipChart.player != null, "the flip chart");
        return title.flipChart;
    }

    public static void ShowPage(FlipChartController flipChart)
    {
        // Calls what the page animation calls, then runs three frames so the texts are applied.
        flipChart.SetQuestionText();
        flipChart.SetRoundText();
        Harness.Frames(3);
    }

    // Logs in and begins the first page, as Begin, the page animation and Get Started do.
    public static FlipChartController OnFirstPage()
    {
        FlipChartController flipChart = Login();
        // Loads page 0 as Begin does, shows it, then starts the round as Get Started does.
        flipChart.LoadQuestion(0);
        ShowPage(flipChart);
        flipChart.GetStartedOnNewRound();
        Harness.Frames(3);
        return flipChart;
    }

    public static List<string> Order(ListController list)
    {
        // Children come back in hierarchy order, so the list's sibling order is the ranking;
        // element names are the item texts, which is how tests compare them with a page's objects.
        return list.GetComponentsInChildren<ListElement>().Select(e => e.name).ToList();
    }

    public static GameObject Tile(ListController list, int index)
    {
        // Picks the tile by sibling index, that is, by current rank.
        return list.transform.GetChild(index).gameObject;
    }

    public static void Drag(GameObject target, Vector3 to)
    {
        // The drag starts at the tile's own position and both the drag and the drop go to the tile
        // itself, with no raycast choosing a target.
        Pointer(target, target.transform.position, ExecuteEvents.beginDragHandler);
        Pointer(target, to, ExecuteEvents.dragHandler);
        Pointer(target, to, ExecuteEvents.endDragHandler);
        Harness.Frames(3);
    }

    public static void Pointer<T>(GameObject target, Vector3 at, ExecuteEvents.EventFunction<T> handler) where T : IEventSystemHandler
    {
        // Only the position is set on a new PointerEventData.
        ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current) { position = at }, handler);
    }

    public static NetworkConnectionToClient Other(int connectionId)
    {
        // The connection has no transport behind it; it is named after its id, for example
        // participant-5.
        NetworkConnectionToClient conn = new NetworkConnectionToClient(connectionId, "participant-" + connectionId);
        NetworkServer.connections[connectionId] = conn;
        GameObject player = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Player"));
        // The Player prefab is added for the connection first and only then marked inactive.
        NetworkServer.AddPlayerForConnection(conn, player);
        player.GetComponent<Player>().inactive = true;
        return conn;
    }

    public static void Respond(NetworkConnectionToClient conn, int page, List<string> ranking)
    {
        User user = new User { username = "other-" + conn.connectionId };
        // The same ranking fills both list arguments and its length the last one; the user is
        // named after the connection, for example other-5.
        Harness.GameState.AddResponse(new QuestionResponse(page, user, ranking, ranking, new List<string>(), new List<string>(), ranking.Count), conn);
    }
}

/*
 * End-to-end checks run whole scenes through Harness, which each test creates in a using block,
 * passing a session for the service to serve where one is needed. A test starts a scene, then
 * waits with Harness.RunUntil until a condition holds. It then inspects scene objects found by
 * name, the GameStateInterface, and the settings and results files under run.Data. Covered are the
 * server, uploader, participant, simulator, and the results saved after two rankings and a
 * confidence page.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The start's jobs: the server loading its question set, the uploader, a participant joining, the
// simulator, and the results the server saves.
public class StartTests
{
    [Fact]
    public void Server_HoldsTheServicesQuestionSetAsPages_AndGetsAResultsId()
    {
        using Harness run = new Harness(Harness.Session());

        // The server builds the same page layout as the two-question unit tests: two rounds of the
        // fruits question, then a media page and one round of the travel question.
        Harness.StartScene("server");

        Assert.Equal(new[] { 0, 1, -1, 0 }, Harness.GameState.pageRounds);
        Assert.Equal(new[] { "Rank these fruits", "Rank these fruits", "Rank these ways to travel", "Rank these ways to travel" }, Harness.GameState.pageSettings.Select(s => s.text));
        // resultsID is private, so it is read by reflection and polled until the service has
        // handed out id 1.
        DatabaseAccessor database = Harness.Find<DatabaseAccessor>("DatabaseAccessor(Clone)");
        FieldInfo resultsID = typeof(DatabaseAccessor).GetField("resultsID", BindingFlags.Instance | BindingFlags.NonPublic);
        Harness.RunUntil(() => (int)resultsID.GetValue(database) == 1, "a results id");
        // The results record the server starts with holds only the text NONE.
        Assert.Equal("NONE", File.ReadAllText(Path.Combine(run.Data, "results", "1.json")));
    }

    [Fact]
    public void Uploader_StoresTheSessionItUploadsAsTheServicesSettings()
    {
        using Harness run = new Harness();

        Scenes.Build("uploader");
        // The test waits for the settings file named by Harness.SettingsId to appear before
        // reading anything back.
        Harness.RunUntil(() => File.Exists(Path.Combine(run.Data, "settings", Harness.SettingsId + ".json")), "the upload");

        // The stored "setting" value must equal the JSON of the uploader's own questionSet, which
        // holds two questions and a top follow-up.
        string stored = JsonConvert.DeserializeObject<Dictionary<string, string>>(run.Get("mindmixer_settings/4/"))["setting"];
        SessionSettings uploaded = Harness.Find<QuestionUploader>("Question Uploader").questionSet;
        Assert.Equal(JsonConvert.SerializeObject(uploaded), stored);
        Assert.Equal(2, uploaded.questions.Count);
        Assert.Equal(FollowUpQuestionType.top, uploaded.followUpQuestion);
    }

    [Fact]
    public void Participant_JoinsWithTheIpCaptured_AndALoginShowsTheTutorial()
    {
        using Harness run = new Harness(Harness.Session());
        Harness.StartScene("participant");
        TitleController title = Harness.Find<TitleController>("Title");
        // Waiting for localPlayer makes sure the connection has completed and the IP has been
        // captured, which is "localhost" here.
        Harness.RunUntil(() => Harness.GameState.localPlayer != null, "the local player");

        Assert.Equal("localhost", Harness.GameState.localPlayer.user.ipAddress);
        Button login = title.GetComponentInChildren<Button>();
        // A nonempty username enables the login button, and clearing it disables the button again.
        title.OnUpdateUsername("Ana");
        Assert.True(login.interactable);
        title.OnUpdateUsername("");
        Assert.False(login.interactable);

        title.GetComponentInChildren<InputField>().text = "Ana";
        title.OnSubmitUsername();
        // A few frames let the submitted name reach the player before the tutorial flip chart is
        // checked.
        Harness.Frames(3);

        Assert.Equal("Ana", Harness.GameState.localPlayer.user.username);
        Assert.True(title.flipChart.gameObject.activeInHierarchy);
        // The tutorial shows the example question's text and starts its list in the example's item
        // order.
        Assert.Equal(title.flipChart.exampleQuestion.text, title.flipChart.questionFrontText.text);
        Assert.Equal(title.flipChart.exampleQuestion.objects, title.flipChart.listController.GetCurrentOrder());
    }

    [Fact]
    public void Participant_WithoutUsernameOrIpCapture_LogsInByItself()
    {
        SessionSettings session = Harness.Session();
        // With neither a username nor an IP required, the participant logs in by itself, using its
        // uniqueID as the username and "Not Captured" as the IP.
        session.requireUsername = false;
        session.captureIP = false;
        using Harness run = new Harness(session);
        Harness.StartScene("participant");
        TitleController title = Harness.Find<TitleController>("Title");

        Harness.RunUntil(() => Harness.GameState.localPlayer != null && Harness.GameState.localPlayer.user.username != "", "the automatic login");

        Assert.True(title.flipChart.gameObject.activeInHierarchy);
        Assert.Equal("Not Captured", Harness.GameState.localPlayer.user.ipAddress);
        Assert.Equal(Harness.GameState.localPlayer.user.uniqueID, Harness.GameState.localPlayer.user.username);
    }

    [Fact]
    public void Simulator_SubmitsEachRankingPage_ThenQuits()
    {
        using Harness run = new Harness(Harness.Session());

        Harness.StartScene("simulator");
        // The simulator ends by requesting an application quit, so the test waits for that with a
        // longer limit.
        Harness.RunUntil(() => Application.quitRequested, "the simulator to quit", 60);

        // Each ranking page received one response, and the media page at index 2 received none.
        Assert.Equal(new[] { 1, 1, 0, 1 }, Harness.GameState.responsesReceivedToPage);
    }

    [Fact]
    public void Results_TheServerSavesResponsesConfidenceAndItsAggregationLog()
    {
        using Harness run = new Harness(Harness.Session(FollowUpQuestionType.top));
        FlipChartController flipChart = Participant.OnFirstPage();
        flipChart.SubmitRanking();
        // The wait screen hides once round two opens, and the page is shown again before the
        // second submit.
        Harness.RunUntil(() => !flipChart.waitScreen.gameObject.activeSelf, "the second round");
        Participant.ShowPage(flipChart);

        flipChart.SubmitRanking();
        // Submitting the last round of a question with a top follow-up opens the confidence screen
        // before anything else.
        Assert.True(flipChart.followUpScreen.gameObject.activeSelf);
        // Results are polled until both rankings are saved, treating a missing record or field as
        // an empty list.
        Harness.RunUntil(() => JsonConvert.DeserializeObject<List<QuestionResponse>>(run.Results(1)?["QuestionResponses"] ?? "[]").Count == 2, "the saved second ranking", 60);
        flipChart.SubmitConfidencePage();
        Harness.RunUntil(() => run.Results(1)?["ConfidenceResponses"].Contains("[0.5]") == true, "the saved results", 60);

        Dictionary<string, string> results = run.Results(1);
        Assert.Equal(2, JsonConvert.DeserializeObject<List<QuestionResponse>>(results["QuestionResponses"]).Count);
        Assert.Equal(new List<float> { 0.5f }, JsonConvert.DeserializeObject<List<ConfidenceResponse>>(results["ConfidenceResponses"]).Single().responses);
        // The aggregation log holds one entry, for page 1, the round that drew on earlier
        // responses.
        Assert.Equal(1, JsonConvert.DeserializeObject<List<AggregationLogEntry>>(results["AggregationLog"]).Single().page);
    }
}

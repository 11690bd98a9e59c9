/*
 * xUnit tests of the moderator screen, the session planner and the network HUD. Each builds a
 * Harness holding Harness.Session, starts the moderator or server scene and calls the controllers'
 * button methods directly. Between actions it runs frames, then checks UI text, game state and the
 * records written to the data folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using Xunit;

// The moderator's, the session planner's and the network HUD's jobs.
public class ModeratorTests
{
    static string Value(Transform view, string path)
    {
        // Transform.Find takes a slash-separated path relative to the view, for example
        // Details/Page/Value.
        return view.Find(path).GetComponent<TMP_Text>().text;
    }

    static List<string> Details(ModeratorController moderator)
    {
        // One string per listed page, in child order, joining question text, question ID, round
        // ID, page, responses and page open with "|"; for example "Rank these fruits|1|1|1|0|YES".
        return moderator.listContentParent.Cast<Transform>().Select(v => string.Join("|", Value(v, "Question Text"),
            Value(v, "Details/Question ID/Value"), Value(v, "Details/Round ID/Value"), Value(v, "Details/Page/Value"),
            Value(v, "Details/Responses/Value"), Value(v, "Details/Page Open/Value"))).ToList();
    }

    [Fact]
    public void Moderator_ListsEachPage_OpensTheNextPage_SwitchesTheView_AndResetsTheServer()
    {
        using Harness run = new Harness(Harness.Session());
        Harness.StartScene("moderator");
        ModeratorController moderator = Harness.Find<ModeratorController>("Moderator");
        // Four rows: the fruits question's two rounds, then the travel question's media page and
        // its one round.
        Harness.RunUntil(() => moderator.player != null && moderator.listContentParent.childCount == 4, "the page list");
        Harness.Frames(1);

        // Fruits' rounds show round IDs 1 and 2, while the travel question, which has a media URL,
        // shows round 0 for its media page and 1 for its round; only page 1 starts open and no
        // page has responses yet.
        Assert.Equal(new[] { "Rank these fruits|1|1|1|0|YES", "Rank these fruits|1|2|2|0|NO", "Rank these ways to travel|2|0|3|0|NO", "Rank these ways to travel|2|1|4|0|NO" }, Details(moderator));
        Assert.Matches(@"^Session \d{4} \| Seconds Online: \d+ \| Users Online: 0$", moderator.subheader.text);

        // Opening the next page marks page 2, the second row, as open.
        moderator.OpenNextPage();
        moderator.SwitchView();
        Harness.Frames(1);
        Assert.EndsWith("|YES", Details(moderator)[1]);
        // Switching the view sets the MaximizeQuestions bool on the moderator's Animator.
        Assert.True(moderator.GetComponent<Animator>().GetBool("MaximizeQuestions"));

        string session = Harness.GameState.sessionID;
        moderator.ResetServer();
        // The service names each new results record by the count of files plus one, so 2.json
        // exists only once two results records have been created; waiting for it as well as page 0
        // makes sure the reset's new record has been written before the session id is compared.
        Harness.RunUntil(() => Harness.GameState.activePageID == 0 && File.Exists(Path.Combine(run.Data, "results", "2.json")), "the reset");
        Assert.NotEqual(session, Harness.GameState.sessionID);
    }

    [Fact]
    public void Planner_EditsTheQuestionSet_UploadsIt_AndAResetLoadsIt()
    {
        using Harness run = new Harness(Harness.Session());
        Harness.StartScene("moderator");
        QuestionPlanner planner = Harness.Find<QuestionPlanner>("Session Planner");
        // The planner is ready once it has the game state and the moderator has its player.
        Harness.RunUntil(() => planner.gameState != null && Harness.Find<ModeratorController>("Moderator").player != null, "the planner");
        Harness.Frames(2);
        QuestionEditorController[] editors = planner.questionContainer.GetComponentsInChildren<QuestionEditorController>();
        Assert.Equal(new[] { "Rank these fruits", "Rank these ways to travel" }, editors.Select(e => e.title.text));
        // The editors are filled from the stored session: the travel question's four items, rounds
        // 2 and 1, and its media URL.
        Assert.Equal(Harness.Session().questions[1].settings.objects, editors[1].GetQuestionSettings().objects);
        Assert.Equal((2, 1, "https://media.example/clip"), (editors[0].GetQuestionSettings().rounds, editors[1].GetQuestionSettings().rounds, editors[1].iFrameURL.text));

        planner.AddQuestion();
        Harness.Frames(2);
        QuestionEditorController added = planner.questionContainer.GetComponentsInChildren<QuestionEditorController>().Last();
        // From fruits, travel, new after the add: MoveUp gives fruits, new, travel; MoveDown on
        // fruits gives new, fruits, travel; RemoveQuestion then drops travel, the last question,
        // and the second added question deletes itself, leaving new, fruits as asserted below.
        added.MoveUp();
        editors[0].MoveDown();
        planner.RemoveQuestion();
        planner.AddQuestion();
        Harness.Frames(2);
        planner.questionContainer.GetComponentsInChildren<QuestionEditorController>().Last().DeleteSelf();
        added.RemoveAnswerChoice();
        Harness.Frames(1);
        // After one answer is removed and one added, the list reads Answer 1, Answer 2, Answer X.
        added.AddAnswerChoice().GetComponent<TMP_InputField>().text = "Answer X";
        added.numRoundsSlider.value = 3;
        // The callout and readout methods are called by hand after each slider value, as the
        // sliders' change events would call them.
        added.UpdateNumRoundsCallout();
        planner.responseSlider.value = 4;
        planner.UpdateResponsesReadout(4);
        planner.captureIPToggle.isOn = false;
        planner.asynchronousToggle.isOn = true;
        planner.usernameToggle.isOn = false;
        Harness.Frames(1);

        // The settings are read back from the edited editors and toggles, not from the stored
        // session.
        SessionSettings edited = planner.GetSessionSettings();
        Assert.Equal(new[] { "New question", "Rank these fruits" }, edited.questions.Select(q => q.settings.text));
        Assert.Equal(new[] { "Answer 1", "Answer 2", "Answer X" }, edited.questions[0].settings.objects);
        Assert.Equal((3, "Rounds: 3", "4"), (edited.questions[0].settings.rounds, added.numRoundsText.text, planner.numResponseReadout.text));
        // The field name asnychronous is spelled as it is on SessionSettings.
        Assert.Equal((4, false, true, false), (edited.responsesPerRound, edited.captureIP, edited.asnychronous, edited.requireUsername));

        planner.UploadQuestionSet();
        // Upload writes settings record 4, so its file contains the added answer once the request
        // has completed.
        Harness.RunUntil(() => File.ReadAllText(Path.Combine(run.Data, "settings", Harness.SettingsId + ".json")).Contains("Answer X"), "the upload");
        Harness.Find<ModeratorController>("Moderator").ResetServer();
        // Only a reset makes the server load the uploaded set.
        Harness.RunUntil(() => Harness.GameState.pageSettings[0].text == "New question", "the reset");

        // Five pages, three rounds for the new question and two for fruits, each question's rounds
        // counted from 0.
        Assert.Equal(new[] { 0, 1, 2, 0, 1 }, Harness.GameState.pageRounds);
        // Taken from the responses-per-round value of 4 set on the planner's slider.
        Assert.Equal(4, Harness.GameState.minResponsesToNextRound);
    }

    static void Click(string button)
    {
        GUILayout.Click(button);
        // Two frames let the HUD handle the click and draw its labels again.
        Harness.Frames(2);
    }

    [Fact]
    public void NetworkHud_StartsAndStopsTheHostTheServerAndTheClient()
    {
        using Harness run = new Harness(Harness.Session());
        Harness.StartScene("server");
        // The server scene starts with the server running, so it is stopped first.
        Click("Stop Server");
        Assert.False(NetworkServer.active);
        // Once stopped, the HUD offers the three ways to start again.
        Assert.Subset(GUILayout.drawn.ToHashSet(), new HashSet<string> { "Host (Server + Client)", "Client", "Server Only" });

        StringWriter log = new StringWriter();
        TextWriter console = System.Console.Out;
        // The console is captured only around the client's click; the refused connection is
        // reported there, since no server is running.
        System.Console.SetOut(log);
        Click("Client");
        System.Console.SetOut(console);
        Assert.Contains("Error: Refused", log.ToString());
        Assert.False(NetworkClient.active);

        Click("Host (Server + Client)");
        // The host is up once the HUD draws its running status line.
        Harness.RunUntil(() => GUILayout.drawn.Any(d => d.StartsWith("<b>Host</b>: running via")), "the host");
        Assert.True(NetworkServer.active && NetworkClient.isConnected);

        Click("Stop Host");
        // Stopping the host stops both the server and the client.
        Assert.False(NetworkServer.active || NetworkClient.active);

        Click("Server Only");
        Assert.True(NetworkServer.active);
        Assert.False(NetworkClient.active);
        Assert.Contains(GUILayout.drawn, d => d.StartsWith("<b>Server</b>: running via"));
    }
}

/*
 * xUnit tests of the participant mode. Each builds a Harness with a session, logs in as Ana
 * through Participant and exercises one part of the flip chart: the tutorial, ranking and
 * submitting, the move limit and undo, the timer, follow-up questions, swarm rounds with a
 * simulated second participant, media pages, the end panel, dark mode and mute, and the drag-order
 * components. Actions are the methods the page's buttons and animations call, or pointer events
 * sent straight to objects. Checks read the UI and the server-side GameStateInterface running in
 * the same process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mirror;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Vuplex.WebView;
using Xunit;

// A participant's jobs, in the participant mode's objects.
public class ParticipantTests
{
    [Fact]
    public void Tutorial_TheCursorReordersTheExampleList_ThenBeginIsInteractable()
    {
        using Harness run = new Harness(Harness.Session());
        FlipChartController flipChart = Participant.Login();
        // Begin stays disabled until the example reorder has played.
        Assert.False(flipChart.buttonController.beginButton.interactable);

        flipChart.ShowExampleReorder();
        flipChart.TriggerExampleReorder();
        // The cursor has finished once its trajectory queue is empty.
        Harness.RunUntil(() => flipChart.groupCursor.trajectoryQueue.trajectory.Count == 0, "the example reorder");
        Harness.Frames(3);

        Assert.Equal(flipChart.exampleQuestionDesiredOrder, Participant.Order(flipChart.listController));
        Assert.True(flipChart.buttonController.beginButton.interactable);
    }

    [Fact]
    public void RankAPage_ADragUsesAMove_AndTheSubmissionReachesTheServer()
    {
        using Harness run = new Harness(Harness.Session());
        FlipChartController flipChart = Participant.OnFirstPage();
        ListController list = flipChart.listController;
        List<string> shown = Participant.Order(list);
        // The shown order holds the page's items in some order, so both sides are sorted before
        // comparing.
        Assert.Equal(Harness.GameState.pageSettings[0].objects.OrderBy(s => s), shown.OrderBy(s => s));
        // With no move made, asking to submit shows the confirmation prompt rather than
        // submitting.
        flipChart.MaybeSubmitRanking();
        Assert.True(flipChart.confirmationPrompt.gameObject.activeSelf);
        flipChart.HideConfirmPrompt();

        // While dragged, a tile is out of its list and shows the selected colour.
        ListElement lifted = Participant.Tile(list, 4).GetComponent<ListElement>();
        lifted.transform.SetParent(flipChart.transform);
        Harness.Frames(1);
        Assert.Equal(lifted.selectedColor, lifted.foregroundOverlay.color);
        // Returned to the list so it again holds five tiles before the real drag.
        lifted.transform.SetParent(list.transform);

        // Dropping tile 4 on tile 0's position puts it first and shifts the others down: a, b, c,
        // d, e becomes e, a, b, c, d.
        Participant.Drag(Participant.Tile(list, 4), Participant.Tile(list, 0).transform.position);

        List<string> moved = new List<string> { shown[4], shown[0], shown[1], shown[2], shown[3] };
        Assert.Equal(moved, Participant.Order(list));
        // The drag counts as one move on the counter.
        Assert.Equal("4 Moves Remaining", flipChart.arrowCounter.flipsRemainingText.text);

        // After a move, the same call submits straight away.
        flipChart.MaybeSubmitRanking();
        Harness.Frames(3);

        Assert.Equal(1, Harness.GameState.responsesReceivedToPage[0]);
        Assert.Equal(moved, Harness.GameState.pageRankings[0]);
        // The counter is indexed rank times five plus the item's index in the page's objects: the
        // dragged item now ranks 0, so if it is objects[3], index 0*5+3 = 3 is counted once.
        Assert.Equal(1, Harness.GameState.receivedRankCounter[0][0 * 5 + Harness.GameState.pageSettings[0].objects.IndexOf(shown[4])]);
    }

    [Fact]
    public void MoveLimit_AMovePastTheCounterIsUndone_AndUndoRestoresTheOrder()
    {
        using Harness run = new Harness(Harness.Session());
        FlipChartController flipChart = Participant.OnFirstPage();
        ListController list = flipChart.listController;
        List<string> start = Participant.Order(list);
        // The limit is set to a single move.
        flipChart.arrowCounter.Init(1);

        Participant.Drag(Participant.Tile(list, 0), Participant.Tile(list, 2).transform.position);
        List<string> oneMove = Participant.Order(list);
        // This second drag goes past the limit, so it is undone and the order stays as after the
        // first.
        Participant.Drag(Participant.Tile(list, 4), Participant.Tile(list, 0).transform.position);

        Assert.NotEqual(start, oneMove);
        Assert.Equal(oneMove, Participant.Order(list));
        Assert.Equal("0 Moves Remaining", flipChart.arrowCounter.flipsRemainingText.text);

        list.Undo();
        Harness.Frames(2);

        Assert.Equal(start, Participant.Order(list));
        // With the only move undone, nothing is left to undo.
        Assert.False(list.undoButton.interactable);

        // A drop raised in the frame the tile lands counts in the next frame.
        Participant.Tile(list, 4).transform.SetSiblingIndex(0);
        // The tile is moved by hand and the move is logged for the next frame, so one frame must
        // run before the history is read.
        list.LogMoveNextFrame(Participant.Tile(list, 0).GetComponent<ListElement>());
        Harness.Frames(1);
        Assert.Equal(Participant.Order(list), list.moveHistory.GetCurrentMove());

        // Counting flips, a drop past the limit is moved back until it is within it, and that order is kept.
        list.Init(start, false, true);
        Harness.Frames(1);
        Participant.Drag(Participant.Tile(list, 0), Participant.Tile(list, 3).transform.position);
        // From a, b, c, d, e, dropping a at index 3 would be three flips; with one flip allowed it
        // goes back to index 1, giving b, a, c, d, e.
        List<string> oneFlip = new List<string> { start[1], start[0], start[2], start[3], start[4] };
        Assert.Equal(oneFlip, Participant.Order(list));
        Assert.Equal(oneFlip, list.moveHistory.GetCurrentMove());
        Assert.Equal("0 Moves Remaining", flipChart.arrowCounter.flipsRemainingText.text);
    }

    [Fact]
    public void Timer_RunningOutSubmitsTheRankingByItself()
    {
        using Harness run = new Harness(Harness.Session());
        FlipChartController flipChart = Participant.OnFirstPage();

        // With maxTime T seconds, 60T minus 10 frames stops one sixth of a second short of the
        // limit, and the 20 frames after it cross it.
        Harness.Frames(60 * Harness.GameState.maxTime - 10);
        Assert.Equal(0, Harness.GameState.responsesReceivedToPage[0]);
        Harness.Frames(20);

        Assert.Equal(1, Harness.GameState.responsesReceivedToPage[0]);
    }

    [Theory]
    [InlineData(FollowUpQuestionType.topBot)]
    [InlineData(FollowUpQuestionType.scaledRanking)]
    public void FollowUp_ShowsItsQuestion_AndItsAnswersReachTheServer(FollowUpQuestionType type)
    {
        using Harness run = new Harness(Harness.Session(type));
        FlipChartController flipChart = Participant.OnFirstPage();
        List<string> ranking = Participant.Order(flipChart.listController);
        // Submits directly, without the confirmation prompt.
        flipChart.SubmitRanking();
        Harness.Frames(3);
        FollowUpScreenController followUp = flipChart.followUpScreen;
        Assert.True(followUp.gameObject.activeSelf);

        if (type == FollowUpQuestionType.topBot)
        {
            // The top question names the first-ranked item and the bottom one the last, index 4 of
            // five.
            Assert.Contains(ranking[0], followUp.topQuestionText.text);
            Assert.Contains(ranking[4], followUp.bottomQuestionText.text);
            followUp.bottomSlider.value = 0.9f;
        }
        else
        {
            // One knob per fruit.
            Knob[] knobs = followUp.scaledRanking.GetComponentsInChildren<Knob>();
            Assert.Equal(5, knobs.Length);
            float before = followUp.GetResponses()[1];
            // The mouse position is set before each message, since the knob follows the mouse
            // between press and release.
            Input.mousePosition = knobs[1].transform.position;
            knobs[1].gameObject.SendMessage("OnMouseDown");
            Input.mousePosition = knobs[1].transform.position + new Vector3(0, -30, 0);
            knobs[1].gameObject.SendMessage("OnMouseDrag");
            knobs[1].gameObject.SendMessage("OnMouseUp");
            // Dragging knob 1 down 30 pixels raises its answer by 0.1, checked to three decimal
            // places.
            Assert.Equal(before + 0.1f, followUp.GetResponses()[1], 3);
        }
        List<float> answers = followUp.GetResponses();
        flipChart.SubmitConfidencePage();
        Harness.Frames(2);

        // confidenceResponses is private, so it is read by reflection; Assert.Single also checks
        // that exactly one response arrived.
        FieldInfo received = typeof(GameStateInterface).GetField("confidenceResponses", BindingFlags.Instance | BindingFlags.NonPublic);
        ConfidenceResponse confidence = Assert.Single((List<ConfidenceResponse>)received.GetValue(Harness.GameState));
        Assert.Equal(answers, confidence.responses);
        // Two answers for topBot, top and bottom, and five for scaledRanking, one per fruit.
        Assert.Equal(type == FollowUpQuestionType.topBot ? 2 : 5, answers.Count);
    }

    [Fact]
    public void Rounds_TheSwarmRankingArrivesOnceEnoughHaveResponded_AndTheGantryShowsIt()
    {
        using Harness run = new Harness(Harness.Session(responsesPerRound: 2));
        FlipChartController flipChart = Participant.OnFirstPage();
        // A second participant on connection 5, with its own inactive Player.
        NetworkConnectionToClient other = Participant.Other(5);
        // A connection with no player; the wait text below still asks for 1 more of 2.
        NetworkServer.connections[6] = new NetworkConnectionToClient(6, "still joining");
        ListController list = flipChart.listController;
        List<string> mine = Participant.Order(list);
        flipChart.SubmitRanking();
        Harness.Frames(3);

        Assert.Contains("1 more of 2", flipChart.waitScreen.waitText.text);
        // The other participant sends Ana's order reversed for page 0.
        Participant.Respond(other, 0, Enumerable.Reverse(mine).ToList());
        Harness.RunUntil(() => !flipChart.waitScreen.gameObject.activeSelf, "the swarm ranking");
        Participant.ShowPage(flipChart);
        // Ana's list keeps her own order until the gantry shows the swarm ranking.
        Assert.Equal(mine, Participant.Order(list));

        // Ana's aggregation entry for page 1 holds the list she is shown.
        List<string> swarm = Harness.GameState.aggregationLog.Single(e => e.page == 1 && e.user.username == "Ana").shownList;
        flipChart.ShowGroupRanking();
        // The group cursor moves the tiles into the swarm order, and is done once its trajectory
        // queue is empty.
        Harness.RunUntil(() => flipChart.groupCursor.trajectoryQueue.trajectory.Count == 0, "the gantry");
        Harness.Frames(3);

        Assert.Equal(swarm, Participant.Order(list));
        int moves = list.moveHistory.GetMoveHistory().Count - 1;
        // moves is the history length minus its first entry, and the limit for the next round is
        // half of that rounded up, at least 1: 3 moves give 2, 0 moves give 1.
        Assert.Equal(Math.Max((moves + 1) / 2, 1), flipChart.arrowCounter.maxFlips);
        Assert.True(flipChart.buttonController.getStartedButton.interactable);

        flipChart.GetStartedOnNewRound();
        Harness.Frames(3);
        Assert.Equal(swarm, Participant.Order(list));
        // The new round starts from the swarm order with no moves counted.
        Assert.Equal(0, list.GetMoveCount());
    }

    [Fact]
    public void MediaPage_OpensTheWebViewWithItsUrl_AndARankingPageClosesIt()
    {
        SessionSettings session = new SessionSettings();
        // A single media question with three items and one round.
        session.questions.Add(Harness.Question("After the clip, rank these", 1, "https://media.example/clip", "A", "B", "C"));
        using Harness run = new Harness(session);
        FlipChartController flipChart = Participant.Login();
        flipChart.LoadQuestion(0);
        Participant.ShowPage(flipChart);

        // The web view has loaded the page's media URL.
        Assert.Equal("https://media.example/clip", flipChart.iFrameController.GetComponentInChildren<CanvasWebViewPrefab>().WebView.Url);
        // Settings whose second argument is true load the new URL into the same web view.
        flipChart.iFrameController.MaybeSetIFrameSettings(new IFrameSettings("https://media.example/next", true));
        Assert.Equal("https://media.example/next", flipChart.iFrameController.GetComponentInChildren<CanvasWebViewPrefab>().WebView.Url);
        flipChart.SubmitRanking();
        Participant.ShowPage(flipChart);

        // After the media page is submitted the ranking page follows, round 1 of 1, and the web
        // view is gone.
        Assert.Equal("Round 1/1", flipChart.GetComponentInChildren<RoundCounterController>().frontText.text);
        Assert.Null(flipChart.iFrameController.GetComponentInChildren<CanvasWebViewPrefab>());
    }

    [Fact]
    public void End_AfterTheLastPageTheEndPanelShows()
    {
        SessionSettings session = new SessionSettings();
        session.questions.Add(Harness.Question("Rank these", 1, "", "A", "B", "C"));
        using Harness run = new Harness(session);
        FlipChartController flipChart = Participant.OnFirstPage();

        // One question with one round, so this submission finishes the session.
        flipChart.SubmitRanking();

        // The end panel is checked with activeInHierarchy, so its parents must be active too,
        // while the flip chart itself has been deactivated.
        Assert.True(flipChart.endPanel.activeInHierarchy);
        Assert.False(flipChart.gameObject.activeSelf);
    }

    [Fact]
    public void DarkModeAndMute_SwitchTheScreensColoursAndImages_AndTheSound()
    {
        using Harness run = new Harness(Harness.Session());
        FlipChartController flipChart = Participant.Login();
        Image background = flipChart.transform.Find("Background").GetComponent<Image>();
        MuteButton mute = Harness.Find<MuteButton>("Mute Button");
        AudioSource audio = Harness.Find<AudioSource>("Audio Source");

        flipChart.PressDarkModeButton();
        // Dark mode turns the question text white and swaps the background sprite; pressing again
        // restores black text and the light sprite.
        Assert.Equal(Color.white, flipChart.questionFrontText.color);
        Assert.Equal("Dark Background", background.sprite.name);
        flipChart.PressDarkModeButton();
        Assert.Equal(Color.black, flipChart.questionFrontText.color);
        Assert.Equal("Light Background", background.sprite.name);

        // Each click on the mute button toggles the audio source's mute, showing the muted icon
        // while muted.
        Participant.Pointer(mute.gameObject, Vector3.zero, ExecuteEvents.pointerClickHandler);
        Assert.True(audio.mute);
        Assert.True(mute.mutedIcon.gameObject.activeSelf);
        Participant.Pointer(mute.gameObject, Vector3.zero, ExecuteEvents.pointerClickHandler);
        Assert.False(audio.mute);
    }

    [Fact]
    public void DragOrderObject_FollowsThePointersY_AndItsContainerKnowsWhileItIsDragged()
    {
        using Harness run = new Harness(Harness.Session());
        Harness.StartScene("participant");
        GameObject containerObject = new GameObject("Drag Container");
        // Built by hand under the Canvas; passing false to SetParent keeps local values rather
        // than world ones.
        containerObject.transform.SetParent(GameObject.Find("Canvas").transform, false);
        DragOrderContainer container = containerObject.AddComponent<DragOrderContainer>();
        GameObject item = new GameObject("Drag Item");
        item.transform.SetParent(containerObject.transform, false);
        item.AddComponent<DragOrderObject>();
        // Two frames so the new components are set up before any pointer event.
        Harness.Frames(2);

        Participant.Pointer(item, Vector3.zero, ExecuteEvents.beginDragHandler);
        // Beginning a drag tells the container which object is being dragged.
        Assert.Same(item, container.objectBeingDragged);
        Participant.Pointer(item, new Vector3(30, -120, 0), ExecuteEvents.dragHandler);
        // Only the pointer's y is taken: a pointer at (30, -120) puts the item at (0, -120), its x
        // left at 0.
        Assert.Equal(new Vector3(0, -120, 0), item.transform.position);
        Participant.Pointer(item, new Vector3(30, -120, 0), ExecuteEvents.endDragHandler);
        // Ending the drag clears the container's dragged object.
        Assert.Null(container.objectBeingDragged);
    }
}

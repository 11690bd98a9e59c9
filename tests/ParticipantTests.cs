using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A participant's jobs, in the participant mode's objects.
public class ParticipantTests
{
    [Fact]
    public void Tutorial_TheCursorReordersTheExampleList_ThenBeginIsInteractable()
    {
        using Harness run = new Harness(Harness.Session());
        FlipChartController flipChart = Participant.Login();
        Assert.False(flipChart.buttonController.beginButton.interactable);

        flipChart.ShowExampleReorder();
        flipChart.TriggerExampleReorder();
        Harness.RunUntil(() => flipChart.groupCursor.trajectoryQueue.trajectory.Count == 0, "the example reorder");
        Harness.Frames(3);

        Assert.Equal(flipChart.exampleQuestionDesiredOrder, Participant.Order(flipChart.listController));
        Assert.True(flipChart.buttonController.beginButton.interactable);
    }

    [Fact]
    public void RankAPage_ADragUsesAMove_AndTheSubmissionReachesTheServer()
    {
        using Harness run = new Harness(Harness.Session());
        FlipChartController flipChart = Participant.Login();
        Participant.BeginFirstPage(flipChart);
        ListController list = flipChart.listController;
        List<string> shown = Participant.Order(list);
        Assert.Equal(Harness.GameState.pageSettings[0].objects.OrderBy(s => s), shown.OrderBy(s => s));

        Participant.Drag(Participant.Tile(list, 4), Participant.Tile(list, 0).transform.position);

        List<string> moved = new List<string> { shown[4], shown[0], shown[1], shown[2], shown[3] };
        Assert.Equal(moved, Participant.Order(list));
        Assert.Equal("4 Moves Remaining", flipChart.arrowCounter.flipsRemainingText.text);

        flipChart.MaybeSubmitRanking();
        Harness.Frames(3);

        Assert.Equal(1, Harness.GameState.responsesReceivedToPage[0]);
        Assert.Equal(moved, Harness.GameState.pageRankings[0]);
        Assert.Equal(1, Harness.GameState.receivedRankCounter[0][0 * 5 + Harness.GameState.pageSettings[0].objects.IndexOf(shown[4])]);
    }
}

/*
 * Each test builds a server-side GameStateInterface the same way and checks one of its rules
 * directly. MakeGameState clears the scene, starts a NetworkManager as server, spawns an object
 * carrying NetworkIdentity and GameStateInterface, and only then hands it a PageQueue built from
 * the SessionSettings. Responses go in through AddResponse, and the tests then read the public
 * page arrays, rank counters and rankings that this call updates. The static helpers ClipCounts,
 * ClipOutliers, GetRandomWeightedIndex and MoveAlgorithm are also checked on fixed inputs with
 * hand-worked results.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The server's rules, on a GameStateInterface made as the server makes it.
public class ServerRulesTests
{
    /// <summary>
    /// The original item order passed to every QuestionResponse, so item indices are A=0, B=1, C=2.
    /// </summary>
    static readonly List<string> Abc = new List<string> { "A", "B", "C" };

    /// <summary>
    /// Scene.Reset runs first so each test starts from the same empty scene, and the server is
    /// started before the object is spawned through NetworkServer.
    /// </summary>
    static GameStateInterface MakeGameState(SessionSettings settings)
    {
        Scene.Reset();
        new GameObject("NetworkManager").AddComponent<NetworkManager>().StartServer();
        GameObject g = new GameObject("GameStateInterface(Clone)");
        g.AddComponent<NetworkIdentity>();
        GameStateInterface gameState = g.AddComponent<GameStateInterface>();
        NetworkServer.Spawn(g);
        gameState.SetQuestionQueue(new PageQueue(settings));
        return gameState;
    }

    /// <summary>
    /// Question 0 has two rounds of three items with no URL, and question 1 has one round of four
    /// items with a URL, which gives the four-page layout asserted below.
    /// </summary>
    static GameStateInterface TwoQuestions(int responsesPerRound = 1)
    {
        SessionSettings settings = new SessionSettings { responsesPerRound = responsesPerRound };
        settings.questions.Add(Harness.Question("Q", 2, "", "A", "B", "C"));
        settings.questions.Add(Harness.Question("Q", 1, "https://media.example/video", "W", "X", "Y", "Z"));
        return MakeGameState(settings);
    }

    /// <summary>
    /// Previous and moved lists default to empty and movesAllotted to 3, which is the shape of a
    /// plain round-zero ranking.
    /// </summary>
    static QuestionResponse Response(int page, User user, List<string> final, List<string> previous = null, List<string> moved = null, int movesAllotted = 3)
    {
        return new QuestionResponse(page, user, final, Abc, previous ?? new List<string>(), moved ?? new List<string>(), movesAllotted);
    }

    [Fact]
    public void PageQueue_PutsAMediaPageBeforeTheRoundsOfAQuestionWithAUrl()
    {
        GameStateInterface gameState = TwoQuestions();

        // Question 0 takes pages 0 and 1 for its rounds, and question 1 gets a media page (round
        // -1) before its round 0. Only page 1 starts not ready because it waits on round 0's
        // responses, and each counter holds items squared cells: 3×3=9 and 4×4=16.
        Assert.Equal(new[] { 0, 1, -1, 0 }, gameState.pageRounds);
        Assert.Equal(new[] { 0, 0, 1, 1 }, gameState.pageQuestionIDs);
        Assert.Equal(new[] { true, false, true, true }, gameState.pageQueue.ready);
        Assert.Equal(new[] { 9, 9, 16, 16 }, gameState.receivedRankCounter.Select(c => c.Length));
        Assert.Equal(4, gameState.numPages);
    }

    [Fact]
    public void AddResponse_CountsARoundZeroRankingAtRankTimesNPlusItem_AndIgnoresUnknownPages()
    {
        GameStateInterface gameState = TwoQuestions();

        // With items A,B,C the ranking C,A,B fills cells 0*3+2=2, 1*3+0=3 and 2*3+1=7, and the
        // response to the nonexistent page 9 changes no counter.
        gameState.AddResponse(Response(0, new User(), new List<string> { "C", "A", "B" }), null);
        gameState.AddResponse(Response(9, new User(), Abc), null);

        Assert.Equal(new float[] { 0, 0, 1, 1, 0, 0, 0, 1, 0 }, gameState.receivedRankCounter[0]);
        Assert.Equal(new[] { 1, 0, 0, 0 }, gameState.responsesReceivedToPage);
    }

    [Fact]
    public void AddResponse_SpreadsALaterRoundsConvictionAlongEachMovedItemsPath()
    {
        GameStateInterface gameState = TwoQuestions();

        // Starting from A,B,C, the user moved B up one place with a single allotted move, giving
        // B,A,C.
        gameState.AddResponse(Response(1, new User(), new List<string> { "B", "A", "C" }, Abc, new List<string> { "B" }, 1), null);

        // B moved up by the user: 0.8 at its new rank, 0.2 at its old; A pushed down with all moves used: 0.4 new, 0.6 old.
        float[] expected = { 0.6f, 0.8f, 0, 0.4f, 0.2f, 0, 0, 0, 1 };
        // Cells are rank*3+item: B goes to 0*3+1=1 and from 1*3+1=4, A goes to 1*3+0=3 and from 0,
        // and C stays at 2*3+2=8 with full weight.
        for (int i = 0; i < expected.Length; i++)
            Assert.Equal(expected[i], gameState.receivedRankCounter[1][i], 4);
    }

    [Fact]
    public void PageRanking_IsRecalculatedFromThePagesResponses()
    {
        // Five responses are needed per round, so page 0 stays open and only its ranking is
        // recomputed.
        GameStateInterface gameState = TwoQuestions(5);

        gameState.AddResponse(Response(0, new User(), new List<string> { "B", "A", "C" }), null);
        gameState.AddResponse(Response(0, new User(), new List<string> { "B", "C", "A" }), null);
        gameState.AddResponse(Response(0, new User(), new List<string> { "A", "B", "C" }), null);

        // Summed positions are B 0+0+1=1, A 1+2+0=3 and C 2+1+2=5, which gives the order B,A,C.
        Assert.Equal(new[] { "B", "A", "C" }, gameState.pageRankings[0]);
    }

    [Fact]
    public void NextPage_OpensOnlyOnceEnoughResponsesHaveCome_AndAMediaPageAtOnce()
    {
        // With two responses required, the first one to page 0 leaves it active even though
        // GetNumResponsesToPage(1) already reports one response.
        GameStateInterface gameState = TwoQuestions(2);

        gameState.AddResponse(Response(0, new User(), Abc), null);
        Assert.Equal(0, gameState.activePageID);
        Assert.Equal(1, gameState.GetNumResponsesToPage(1));

        gameState.AddResponse(Response(0, new User(), Abc), null);
        Assert.Equal(1, gameState.activePageID);

        // A single response to page 1 is enough for activePageID to reach 2, question 1's media
        // page.
        gameState.AddResponse(Response(1, new User(), Abc, Abc), null);
        Assert.Equal(2, gameState.activePageID);
    }

    [Fact]
    public void ClipCounts_DropsWeightsUnderTheClippingShare_AndClipOutliersMovesTailMassInward()
    {
        SessionSettings settings = new SessionSettings();
        settings.questions.Add(Harness.Question("Q", 1, "", "A", "B"));
        GameStateInterface gameState = MakeGameState(settings);

        // The 0.05 weight is zeroed, and the other three are divided by their remaining sum
        // 1+2+0.95=3.95.
        float[] clipped = gameState.ClipCounts(new[] { 0.05f, 1f, 2f, 0.95f }, 2);
        Assert.Equal(new[] { 0f, 1 / 3.95f, 2 / 3.95f, 0.95f / 3.95f }, clipped);

        // Each 0.02 tail is moved onto its inner neighbour: 0.48+0.02=0.5.
        float[] outliers = gameState.ClipOutliers(new[] { 0.02f, 0.48f, 0.48f, 0.02f }, 0, 2);
        Assert.Equal(new[] { 0f, 0.5f, 0.5f, 0f }, outliers);

        // An all-zero count array comes back as all zeros, not as a division by a zero sum.
        Assert.Equal(new float[4], gameState.ClipCounts(new float[4], 2));
    }

    [Fact]
    public void WeightedIndex_WhenNoWeightIsPicked_FallsBackToAnItemNotYetChosen()
    {
        GameStateInterface gameState = TwoQuestions();

        // Neither zero weight can be picked and NaN gives nothing to draw, so the result is index
        // 2, the only index outside the chosen list {0,1}.
        Assert.Equal(2, gameState.GetRandomWeightedIndex(new[] { 0f, 0f, float.NaN }, new User(), new List<int> { 0, 1 }));
    }

    [Theory]
    [InlineData(true, true)]
    [InlineData(false, true)]
    [InlineData(false, false)]
    public void ProbabilisticRanking_IsAPermutationOfThePagesItems(bool challenge, bool feedback)
    {
        // The cases cover challenge and feedback both on, feedback only, and both off, on two
        // rounds of four items.
        SessionSettings settings = new SessionSettings { challenge = challenge, feedback = feedback };
        settings.questions.Add(Harness.Question("Q", 2, "", "A", "B", "C", "D"));
        GameStateInterface gameState = MakeGameState(settings);
        User user = new User();
        gameState.AddResponse(Response(0, user, new List<string> { "D", "C", "B", "A" }), null);
        gameState.AddResponse(Response(0, new User(), new List<string> { "A", "C", "B", "D" }), null);

        // One ranking is for a user who answered round 0 and one for a user who did not. Since the
        // result is random, only its item set is checked.
        List<string> ranking = gameState.GetPageRanking(1, user);
        List<string> withoutAnEarlierResponse = gameState.GetPageRanking(1, new User());

        Assert.Equal(new[] { "A", "B", "C", "D" }, ranking.OrderBy(s => s));
        Assert.Equal(new[] { "A", "B", "C", "D" }, withoutAnEarlierResponse.OrderBy(s => s));
    }

    [Fact]
    public void PageRanking_OfAnUnsupportedAggregationMechanismIsNull()
    {
        // The hyperswarm mechanism has no ranking, so GetPageRanking returns null even after a
        // response.
        SessionSettings settings = new SessionSettings { aggregationMechanism = AggregationMechanism.hyperswarm };
        settings.questions.Add(Harness.Question("Q", 2, "", "A", "B", "C"));
        GameStateInterface gameState = MakeGameState(settings);
        gameState.AddResponse(Response(0, new User(), Abc), null);

        Assert.Null(gameState.GetPageRanking(1, new User()));
    }

    [Fact]
    public void MoveAlgorithm_FindsTheMovesBetweenTwoOrders_AndTheirDistance()
    {
        List<string> goal = new List<string> { "A", "B", "C", "D" };
        List<string> start = new List<string> { "B", "C", "D", "A" };

        // Turning B,C,D,A into A,B,C,D takes one move: A from index 3 to index 0.
        Move move = Assert.Single(MoveAlgorithm.CalcMoves(goal, start));

        Assert.Equal(("A", 3, 0, 3), (move.item, move.moveStartIndex, move.moveEndIndex, move.originalListLocation));
        Assert.Equal(2.05f, MoveAlgorithm.Distance(goal, start), 4);
        Assert.Equal(0f, MoveAlgorithm.Distance(goal, goal));
    }
}

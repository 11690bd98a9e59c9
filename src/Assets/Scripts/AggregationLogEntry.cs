/*
 * Records one aggregation step for a user: the list shown on a page, the previous response that
 * came back, and the rankings, with a move distance and a move count derived by MoveAlgorithm.
 * DatabaseAccessor.UploadGameState serializes lists of these entries with JsonConvert.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;


public class AggregationLogEntry
{
    public int page;

    public User user;
    public List<string> shownList;
    public List<string> receivedList;
    public List<string> lastRoundShownList;
    public List<string> itemsMoved;

    public int totalMovesAllotted;

    public float requestReceivedTime;
    public float requestProcessedTime;
    public float[] receivedRankings;
    public float[] shownRankings;
    public float[] convictions;

    public float moveDist;
    public int moveCount;

    public AggregationLogEntry(int page,
    User user,
    List<string> shownList,
    float timeProcessed,
    QuestionResponse lastResponse, float[] shownRankings,
    float[] receivedRankings)
    {
        this.page = page;
        this.user = user;
        this.shownList = shownList;
        this.requestProcessedTime = timeProcessed;
        // Without a previous response, receivedList, itemsMoved, lastRoundShownList, convictions
        // and the move fields keep their defaults of null or zero.
        if (lastResponse != null)
        {
            this.receivedList = lastResponse.finalList;
            this.totalMovesAllotted = lastResponse.totalMovesAllotted;
            this.itemsMoved = lastResponse.itemsMoved;
            this.lastRoundShownList = lastResponse.initialList;
            this.convictions = lastResponse.convictions;

            // Both metrics compare this page's shown list with the previous response's finalList.
            this.moveDist = MoveAlgorithm.Distance(shownList, lastResponse.finalList);
            this.moveCount = MoveAlgorithm.CalcItemsMoved(shownList, lastResponse.finalList);


        }
        else
            Debug.Log("Received null lastResponse");

        this.shownRankings = shownRankings;
        this.receivedRankings = receivedRankings;
    }


}

/*
 * Serializable data for the session. It holds each question's settings, its collected ranking
 * responses and round rankings, and per-page confidence responses submitted by a user.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class QuestionSettings
{
    public string text;
    public int rounds;
    public List<string> objects;
    public bool showPoints;
    public RankingType rankingType;
    public int timeLimit = 90;
    /// <summary>
    /// Left empty, it adds no media page in PageQueue.
    /// </summary>
    public string iFrameURL = "";
}

[System.Serializable]
public class QuestionResponse
{
    public int page;
    public User user;
    public List<string> finalList;
    /// <summary>
    /// The initial, previous-round and final orders sit together with the moved items and the move
    /// allowance for that page.
    /// </summary>
    public List<string> initialList;
    public List<string> previousRoundList;
    public List<string> itemsMoved;
    public int totalMovesAllotted;
    public System.Int64 timeReceivedByServer;

    public float[] convictions;

    /// <summary>
    /// The parameterless constructors allow empty instances that are filled field by field.
    /// </summary>
    public QuestionResponse()
    {
    }
    public QuestionResponse(int _page, User _user, List<string> _finalList, List<string> _initialList, List<string> _previousRoundList, List<string> _itemsMoved, int _totalMovesAllotted)
    {
        page = _page;
        user = _user;
        finalList = _finalList;
        initialList = _initialList;
        previousRoundList = _previousRoundList;
        itemsMoved = _itemsMoved;
        totalMovesAllotted = _totalMovesAllotted;
    }
}

[System.Serializable]
public class ConfidenceResponse
{
    public int page;
    public User user;
    public List<float> responses;

    public ConfidenceResponse()
    {

    }

    public ConfidenceResponse(int _page, User _user, List<float> _responses)
    {
        page = _page;
        user = _user;
        responses = _responses;
    }
}

[CreateAssetMenu]
[System.Serializable]
public class Question
{
    public QuestionSettings settings;
    public List<QuestionResponse> responses = new List<QuestionResponse>();
    public List<List<string>> roundRankings = new List<List<string>>();
}

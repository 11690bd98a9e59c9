/*
 * Turns a session's questions into parallel lists of pages, one entry per page, which
 * GetPageFromQueue reads by index. Each question adds a media page with round -1 when its
 * iFrameURL is non-empty, then one page per round.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PageQueue
{
    public SessionSettings settings;
    public List<Question> questions;
    public List<int> rounds; // list element = -1 if intro question; 0 if first round
    /// <summary>
    /// True for media pages and first rounds, false for later rounds.
    /// </summary>
    public List<bool> ready;

    public PageQueue(SessionSettings sessionSettings)
    {
        settings = sessionSettings;
        ResetQueue();
        Debug.Log(string.Format("{0}", sessionSettings));
        Debug.Log(string.Format("{0}", sessionSettings.questions));
        // Indexing the first question throws if the session has no questions.
        Debug.Log(string.Format("{0}", sessionSettings.questions[0]));
        Debug.Log(string.Format("{0}", sessionSettings.requireUsername));
        CreateQuestionIterationQueue(sessionSettings);
    }

    void ResetQueue()
    {
        questions = new List<Question>();
        rounds = new List<int>();
        ready = new List<bool>();
    }

    void CreateQuestionIterationQueue(SessionSettings settings)
    {
        foreach (Question q in settings.questions)
        {
            if (q.settings.iFrameURL != "")
            {
                AddPageToQueue(q, -1, true);
            }
            for (int i = 0; i < q.settings.rounds; i++)
            {
                // Example: a question with a URL and 2 rounds adds (-1, ready), (0, ready), (1,
                // not ready).
                AddPageToQueue(q, i, (i <= 0));
            }
        }
    }

    void AddPageToQueue(Question q, int round, bool r)
    {
        questions.Add(q);
        rounds.Add(round);
        ready.Add(r);
    }

    public (Question, int, bool) GetPageFromQueue(int queueID)
    {
        // queueID must lie within the list count.
        return (questions[queueID], rounds[queueID], ready[queueID]);
    }
}

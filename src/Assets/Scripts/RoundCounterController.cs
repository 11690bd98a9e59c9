/*
 * Writes the round and question counters shown on screen; round -1 reads as the media window,
 * matching PageQueue's media pages.
 */
using UnityEngine;
using TMPro;

public class RoundCounterController : MonoBehaviour
{
    public TMP_Text frontText;
    public TMP_Text questionText;

    public void Init()
    {
    }
    public void SetFrontText(int roundID, int maxRounds)
    {
        frontText.text = GetText(roundID, maxRounds);
    }

    public void SetQuestionText(int questionID, int numQuestions)
    {
        // Adds one to both values, so (0, 4) shows "Q1/5".
        questionText.text = string.Format("Q{0}/{1}", questionID + 1, numQuestions + 1);
    }

    public void SetQuestionText(string s)
    {
        questionText.text = s;
    }

    string GetText(int roundID, int maxRounds)
    {
        if (roundID == -1)
        {
            return "Media Window";
        }
        return string.Format("Round {0}/{1}", roundID + 1, maxRounds);
    }
}

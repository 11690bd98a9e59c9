/*
 * Shows one question's text, identifiers, response count, open state and page settings in a
 * details panel. Awake resolves the text fields by child names, so SetQuestionDetails can only
 * fill them after Awake has run.
 */
using UnityEngine;
using TMPro;

public class QuestionDetailViewController : MonoBehaviour
{
    TMP_Text questionText;
    Transform details;
    TMP_Text questionID;
    TMP_Text roundID;
    TMP_Text pageID;
    TMP_Text responses;
    TMP_Text pageOpen;
    /// <summary>
    /// Unlike the other text fields, this one is assigned in the inspector rather than found in
    /// Awake.
    /// </summary>
    public TMP_Text pageSettings;

    private void Awake()
    {
        // Each lookup needs the named child, and under Details its Value child, to exist;
        // otherwise GetComponent is called on null and Awake throws.
        questionText = transform.Find("Question Text").GetComponent<TMP_Text>();

        details = transform.Find("Details");

        questionID = details.Find("Question ID").Find("Value").GetComponent<TMP_Text>();
        roundID = details.Find("Round ID").Find("Value").GetComponent<TMP_Text>();
        pageID = details.Find("Page").Find("Value").GetComponent<TMP_Text>();
        responses = details.Find("Responses").Find("Value").GetComponent<TMP_Text>();
        pageOpen = details.Find("Page Open").Find("Value").GetComponent<TMP_Text>();

    }

    void Update()
    {
    }

    public void SetQuestionDetails(string _text, int _questionID, int _roundID, int _pageID, int _numResponses, bool open, QuestionSettings questionSettings)
    {
        questionText.text = _text;
        questionID.text = _questionID.ToString();
        roundID.text = _roundID.ToString();
        pageID.text = _pageID.ToString();
        responses.text = _numResponses.ToString();
        pageOpen.text = open ? "YES" : "NO";

        // The settings block lists the iFrame URL, round count, time limit and answer choices,
        // with TextMeshPro rich text for the bold heading.
        this.pageSettings.text = string.Format("  - iFrame URL: {0}\n  - Rounds:{1}\n  - Time Limit: {2}\n<b>Answer Choices</b>: {3}", questionSettings.iFrameURL, questionSettings.rounds, questionSettings.timeLimit, DebugLogUtils.ListToItemizedString(questionSettings.objects));
    }
}

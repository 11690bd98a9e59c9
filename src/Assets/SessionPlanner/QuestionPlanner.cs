/*
 * Builds and edits a session plan. Update polls for the networked GameStateInterface until one
 * with at least one question exists. Init then creates a QuestionEditorController per question and
 * copies the session options into the slider and toggles. GetSessionSettings reads everything
 * back, taking question order from the editors' sibling order, and UploadQuestionSet passes the
 * result to the moderator. Adding or removing an editor sets updateNextFrame so the parent layout
 * is rebuilt on the following frames.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class QuestionPlanner : MonoBehaviour
{
    GameObject questionDisplayWindow;


    public Transform questionContainer;
    public GameStateInterface gameState;
    public ModeratorController moderator;
    public DatabaseAccessor database;
    public VerticalLayoutGroup content;
    public QuestionSettings defaultSettings;

    [Header("Session Settings Objects")]
    public TMP_Text numResponseReadout;
    public Slider responseSlider;
    public Toggle captureIPToggle;
    public Toggle asynchronousToggle;
    public Toggle usernameToggle;

    SessionSettings sessionSettings = new SessionSettings();

    int updateNextFrame = 0;


    void Start()
    {
    }

    void Update()
    {
        if (gameState == null)
        {
            // Init runs only once, because TryFindGameState assigns gameState before calling it
            // and this check then stops the polling.
            TryFindGameState();
        }


        if (updateNextFrame > 0)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.transform.parent as RectTransform);

            updateNextFrame -= 1;
        }

    }

    public void AddQuestion(QuestionSettings qS)
    {
        Debug.Log("Adding Question");

        GameObject g = Instantiate(Resources.Load("Question Editor"), questionContainer) as GameObject;
        QuestionEditorController questionEditor = g.GetComponent<QuestionEditorController>();
        questionEditor.Init(qS);
        updateNextFrame = 3;
    }

    public void DeleteQuestion(QuestionEditorController q)
    {
        Destroy(q.gameObject);
    }

    public void AddQuestion()
    {
        AddQuestion(defaultSettings);
    }

    public void MoveQuestion(QuestionEditorController q, int dir)
    {
        // Clamped below at 0, so moving the first editor up leaves it in place.
        q.transform.SetSiblingIndex(Mathf.Max(q.transform.GetSiblingIndex() + dir, 0));
    }

    public void UpdateResponsesReadout(float f)
    {
        // Truncates toward zero, so 2.7 shows 2, matching the cast in GetSessionSettings.
        numResponseReadout.text = string.Format("{0}", (int)f);
    }




    public void RemoveQuestion()
    {
        Debug.Log("Destroying Question");

        // Needs at least one editor, since Last throws on an empty sequence. Destroy takes effect
        // after this frame, and the deferred rebuilds cover that.
        Destroy(questionContainer.GetComponentsInChildren<QuestionEditorController>().Last().gameObject);
        updateNextFrame = 3;

    }


    public SessionSettings GetSessionSettings()
    {

        sessionSettings.questions = GetQuestions();
        sessionSettings.responsesPerRound = (int)responseSlider.value;

        sessionSettings.captureIP = captureIPToggle.isOn;

        sessionSettings.asnychronous = asynchronousToggle.isOn;
        sessionSettings.requireUsername = usernameToggle.isOn;

        return sessionSettings;
    }


    public List<Question> GetQuestions()
    {
        List<Question> questions = new List<Question>();
        Question q;
        int i = 0;
        // Only active editors are returned, in hierarchy order, so the sibling order set by
        // MoveQuestion decides the question order.
        foreach (QuestionEditorController questionEditor in questionContainer.GetComponentsInChildren<QuestionEditorController>())
        {
            q = new Question();
            q.settings = questionEditor.GetQuestionSettings();
            questions.Add(q);
            i += 1;
        }

        return questions;
    }

    public void Init(GameStateInterface gameState)
    {

        this.sessionSettings = gameState.sessionSettings;



        // New editors are appended to whatever the container already holds.
        foreach (Question q in sessionSettings.questions)
        {
            Debug.Log("Making new question");
            AddQuestion(q.settings);
        }

        responseSlider.value = sessionSettings.responsesPerRound;
        UpdateResponsesReadout(sessionSettings.responsesPerRound);

        captureIPToggle.isOn = sessionSettings.captureIP;
        asynchronousToggle.isOn = sessionSettings.asnychronous;
        usernameToggle.isOn = sessionSettings.requireUsername;

    }

    public void TryFindGameState()
    {


        GameObject g = GameObject.Find("GameStateInterface(Clone)");

        // Unity names an instantiated prefab with a (Clone) suffix. A game state without questions
        // yet is ignored and polled again next frame.
        if (g != null && g.GetComponent<GameStateInterface>().sessionSettings.questions.Count > 0)
        {
            gameState = g.GetComponent<GameStateInterface>();
            Init(gameState);
            Debug.Log("Found Gamestate, init");
        }

    }



    public void UploadQuestionSet()
    {
        Debug.Log("Uploading Question set...");
        moderator.UploadQuestionSet(GetSessionSettings());


    }




}

/*
 * Edits one question of a session plan. Init fills the title, the answer inputs, the round slider
 * and the iframe URL field from a QuestionSettings, and GetQuestionSettings reads them back into a
 * new one. Answer choices are prefab instances under answerContainer, so their order comes from
 * that hierarchy. Adding or removing a choice sets updateNextFrame, and Update then forces a
 * parent layout rebuild on each following frame until the counter reaches zero.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class QuestionEditorController : MonoBehaviour
{
    public TMP_InputField title;
    public TMP_Text numRoundsText;
    public Slider numRoundsSlider;
    public TMP_InputField iFrameURL;


    public GameObject answerContainer;
    public QuestionPlanner planner;

    /// <summary>
    /// Frames still to rebuild; setting it to 3 gives one rebuild in each of the next three Update
    /// calls.
    /// </summary>
    int updateNextFrame = 0;

    void Start()
    {
        planner = GameObject.Find("Session Planner").GetComponent<QuestionPlanner>();

    }

    void Update()
    {
        if (updateNextFrame > 0)
        {
            updateNextFrame -= 1;
            ForceRebuild();
        }
    }




    public void Init(QuestionSettings qS)
    {
        title.text = qS.text;
        foreach (string ob in qS.objects)
        {
            AddAnswerChoice(ob);
        }
        numRoundsSlider.value = qS.rounds;
        iFrameURL.text = qS.iFrameURL;

    }

    public void UpdateNumRoundsCallout()
    {
        numRoundsText.text = string.Format("Rounds: {0}", (int)numRoundsSlider.value);
    }

    public QuestionSettings GetQuestionSettings()
    {
        QuestionSettings settings = new QuestionSettings();
        settings.text = title.text;
        settings.rounds = 3;
        settings.iFrameURL = iFrameURL.text;
        settings.rounds = (int)numRoundsSlider.value;
        settings.objects = new List<string>();
        // Only active TMP_InputField children are returned, in hierarchy order, so the answer list
        // follows the on-screen order of the choices.
        foreach (TMP_InputField ob in answerContainer.GetComponentsInChildren<TMP_InputField>())
        {
            settings.objects.Add(ob.text);

        }
        return settings;
    }

    void ForceRebuild()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(this.transform.parent as RectTransform);
        Debug.Log(string.Format("Redrew: {0}", Time.frameCount));
    }

    public GameObject AddAnswerChoice()
    {
        Debug.Log("Adding answer choice");
        GameObject g = Instantiate(Resources.Load("AnswerOptionInput"), answerContainer.transform) as GameObject;

        updateNextFrame = 3;

        return g;
    }

    public void AddAnswerChoice(string s)
    {
        GameObject g = AddAnswerChoice();
        g.GetComponent<TMP_InputField>().text = s;
    }
    public void RemoveAnswerChoice()
    {
        Debug.Log("Destroying answer choice");

        // Removes the last choice in hierarchy order. At least one answer input must exist, since
        // Last throws on an empty sequence. Destroy only takes effect after this frame, and the
        // deferred rebuilds cover that.
        Destroy(answerContainer.GetComponentsInChildren<TMP_InputField>().Last().gameObject);
        updateNextFrame = 3;

    }

    public void DeleteSelf()
    {
        Debug.Log("Destroying answer choice");

        Destroy(this.gameObject);
    }

    public void MoveUp()
    {
        Debug.Log("Moving up");
        planner.MoveQuestion(this, -1);
    }
    public void MoveDown()
    {
        Debug.Log("Moving down");
        planner.MoveQuestion(this, 1);
    }
}

/*
 * Shows one of three follow-up prompts after a ranking and returns its answers as floats. The
 * prompts ask for confidence in the top item, confidence in the top and bottom items, or a scaled
 * ranking. Each Enable call goes through ShowQuestion, which records the type and turns the
 * matching widgets on and the rest off. GetResponses then reads the widgets that match that
 * recorded type.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FollowUpScreenController : MonoBehaviour
{
    public TMP_Text topQuestionText;
    public Slider topSlider;
    public TMP_Text bottomQuestionText;
    public Slider bottomSlider;
    public ScaledRankingController scaledRanking;

    FollowUpQuestionType questionType;

    public void EnableTopQuestion(string top, RankingType rankingType)
    {
        ShowQuestion(FollowUpQuestionType.top);
        topQuestionText.text = string.Format("How confident are you that <b>{0}</b> belongs at the top?", top);
    }

    public void EnableTopAndBotQuestion(string top, string bottom, RankingType rankingType)
    {
        EnableTopQuestion(top, rankingType);
        // EnableTopQuestion first shows only the top widgets; this second call overrides that to
        // show both pairs.
        ShowQuestion(FollowUpQuestionType.topBot);
        bottomQuestionText.text = string.Format("How confident are you that <b>{0}</b> belongs at the bottom?", bottom);
    }

    public void EnableScaledRanking(List<string> ranking)
    {
        ShowQuestion(FollowUpQuestionType.scaledRanking);
        // Reset runs before Init so each ranking starts from a reset state.
        scaledRanking.Reset();
        scaledRanking.Init(ranking);
    }

    void ShowQuestion(FollowUpQuestionType type)
    {
        questionType = type;
        bool top = type == FollowUpQuestionType.top || type == FollowUpQuestionType.topBot;
        topQuestionText.gameObject.SetActive(top);
        topSlider.gameObject.SetActive(top);
        bottomQuestionText.gameObject.SetActive(type == FollowUpQuestionType.topBot);
        bottomSlider.gameObject.SetActive(type == FollowUpQuestionType.topBot);
        scaledRanking.gameObject.SetActive(type == FollowUpQuestionType.scaledRanking);
    }

    /// <summary>
    /// Top gives one value and top-and-bottom gives two. For example, untouched sliders set to 0.5
    /// give [0.5, 0.5]. The scaled ranking returns whatever its controller's GetAnswers returns.
    /// </summary>
    public List<float> GetResponses()
    {
        if (questionType == FollowUpQuestionType.scaledRanking)
        {
            return scaledRanking.GetAnswers();
        }

        List<float> responses = new List<float>() { topSlider.value };
        if (questionType == FollowUpQuestionType.topBot)
        {
            responses.Add(bottomSlider.value);
        }
        return responses;
    }
}

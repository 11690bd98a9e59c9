/*
 * Places a knob beside each item of a non-draggable list and reads each knob's position as a rank
 * from 0 at the top of slideArea to 1 at the bottom. CreateSliders spaces the knobs evenly and
 * freezes some of them. Every frame, Update refreshes each knob's rank from its position and
 * bounds it between its neighbours. GetAnswers returns the ranks in list order.
 */
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;

using UnityEngine.UI.Extensions;
public class ScaledRankingController : MonoBehaviour
{
    List<GameObject> sliders = new List<GameObject>();
    public float minRankingDifference;

    public RectTransform slideArea;
    public Transform sliderParent;

    public int numItems;

    ListController listController;

    GameObject knobPrefab;

    void OnEnable()
    {
        listController = GetComponentInChildren<ListController>();
        // OnEnable must run before Init, which uses listController and this prefab.
        knobPrefab = Resources.Load("Confidence Slider") as GameObject;
    }

    public void Init(List<string> answerStrings)
    {
        numItems = answerStrings.Count;
        listController.Init(answerStrings, false, false);
        GetComponentInChildren<ReorderableList>().IsDraggable = false;

        CreateSliders();
    }



    void CreateSliders()
    {
        List<ListElement> listElements = listController.GetListElements();


        for (int i = 0; i < listElements.Count; i++)
        {
            // Frozen knobs are the first, the last, and even indices except the second-to-last.
            // For 5 items that freezes 0, 2 and 4; for 4 items only 0 and 3, since 2 is
            // second-to-last. Ranks start evenly spaced (0, 0.25, 0.5, 0.75, 1 for 5 items), and
            // Max(1, ...) keeps a single item at 0 instead of dividing by zero.
            bool freeze = i == 0 || i == (listElements.Count - 1) || (i % 2 == 0 && (i != listElements.Count - 2));
            GameObject g = CreateSlider(freeze, listElements[i].gameObject, i / (1.0F * Mathf.Max(1, listElements.Count - 1)));
            sliders.Add(g);
        }
    }


    GameObject CreateSlider(bool freeze, GameObject linkedObject, float fracRank)
    {
        GameObject slider = Instantiate(knobPrefab, sliderParent);
        Knob knobComponent = slider.GetComponent<Knob>();


        knobComponent.Init(freeze, linkedObject, this);
        Vector3 desiredPosition = GetLocationFromRank(fracRank);
        knobComponent.transform.position = new Vector3(slideArea.position.x, desiredPosition.y);

        return slider;
    }

    /// <summary>
    /// Rank 0 maps to the top edge (yMax) and rank 1 to the bottom edge (yMin) in local space, then
    /// to world space; GetScaledRank inverts this mapping.
    /// </summary>
    public Vector3 GetLocationFromRank(float rank)
    {
        return slideArea.TransformPoint(0f,
        (1 - rank) * (slideArea.rect.yMax - slideArea.rect.yMin) + slideArea.rect.yMin, 0f);
    }
    public float GetScaledRank(GameObject g)
    {
        return GetScaledRank(g.transform.position);
    }
    public float GetScaledRank(Vector3 location)
    {
        return 1 - ((slideArea.InverseTransformPoint(location).y - slideArea.rect.yMin) / (slideArea.rect.yMax - slideArea.rect.yMin));
    }
    public List<float> GetAnswers()
    {
        List<float> answers = new List<float>();

        foreach (GameObject g in sliders)
        {
            answers.Add(GetScaledRank(g));
        }

        Debug.Log("Creatd Scaled Rankings: " + DebugLogUtils.ListToItemizedString(answers));
        return answers;
    }



    public void Reset()
    {
        foreach (GameObject slider in sliders)
        {
            Destroy(slider);
        }
        sliders.Clear();


    }

    // Update is called once per frame
    void Update()
    {
        UpdateMinMaxValues();

    }

    void UpdateMinMaxValues()
    {
        // All ranks are refreshed before any bounds are computed, so each knob is limited by its
        // neighbours' current positions.
        foreach (GameObject g in sliders)
        {
            g.GetComponent<Knob>().rank = GetScaledRank(g);
        }
        for (int i = 0; i < sliders.Count; i++)
        {
            Knob k = sliders[i].GetComponent<Knob>();
            // With minRankingDifference 0.05 and neighbours at 0.25 and 0.75, this knob may range
            // from 0.3 to 0.7. The first and last knobs are bounded by 0 and 1.
            float minValue = i > 0 ? sliders[i - 1].GetComponent<Knob>().rank + minRankingDifference : 0.0F;

            float maxValue = i < sliders.Count - 1 ? sliders[i + 1].GetComponent<Knob>().rank - minRankingDifference : 1.0F;

            k.SetMinMaxRank(minValue, maxValue);
        }


    }

}

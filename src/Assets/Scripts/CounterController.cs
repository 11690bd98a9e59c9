/*
 * Shows how many flips or moves a user has left. Init picks the wording and the maximum.
 * RedrawFlips writes the remaining count and switches to the error colour once the maximum is
 * passed. Visibility only changes the text's alpha, and RedrawFlips keeps that alpha.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
public class CounterController : MonoBehaviour
{
    List<Image> ticks = new List<Image>();
    Image tickPrefab;
    public Color onColor;
    public Color offColor;

    public Color textNormal;
    public Color textError;
    public GameObject tickParent;

    public int maxFlips;
    public TMP_Text flipsRemainingText;

    public bool useFlipsNotMoves;

    string type;
    bool visible = false;

    public void Init(int numFlips)
    {
        Init(numFlips, useFlipsNotMoves);
    }

    public void Init(int numFlips, bool useFlips)
    {
        this.useFlipsNotMoves = useFlips;


        this.type = useFlipsNotMoves ? "Flips" : "Moves";
        this.maxFlips = numFlips;
        LoadTickPrefab();
        Reset();
    }

    void LoadTickPrefab()
    {
        if (useFlipsNotMoves)
            tickPrefab = Resources.Load<Image>("Tick");
        else
            tickPrefab = Resources.Load<Image>("Move Icon");
    }



    public void RedrawFlips(int flipsUsed)
    {
        // Drops the final letter when exactly one is left. With max 3: used 2 gives "1 Move
        // Remaining", used 3 gives "0 Moves Remaining", and used 4 gives "No Moves Left". Init
        // must run first so that type is set.
        string missingType = (maxFlips - flipsUsed) != 1 ? type : type.Substring(0, type.Length - 1);
        if (flipsUsed <= maxFlips)
        {
            flipsRemainingText.text = string.Format("{0} {1} Remaining", maxFlips - flipsUsed, missingType);
            flipsRemainingText.color = textNormal;
            flipsRemainingText.alpha = visible ? 1.0F : 0.0F;
        }
        else
        {
            flipsRemainingText.text = "No " + missingType + " Left";
            flipsRemainingText.color = textError;
            flipsRemainingText.alpha = visible ? 1.0F : 0.0F;
        }
    }

    public void Reset()
    {
    }

    public void SetVisibility(bool visible)
    {
        this.visible = visible;

        flipsRemainingText.alpha = visible ? 1.0F : 0.0F;
    }
}

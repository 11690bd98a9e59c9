/*
 * Writes step-by-step instruction text into one TextMeshPro field for the example, the rounds that
 * work from the group ranking, ordinary pages and the media window. SetPolledInstructions1 caches
 * the flip counts for a round, so SetPolledInstructions2 can reuse them when it is called without
 * positive values. The whole instruction panel is shown or hidden by activating its game object.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class InstructionController : MonoBehaviour
{
    public TMP_Text topInstructionText;
    public ButtonController buttonController;
    public RectTransform flipChartScrollView;

    #region Polled Variables
    /// <summary>
    /// Cached by SetPolledInstructions1 and overwritten by SetPolledInstructions2 only when it is
    /// given positive values.
    /// </summary>
    int numFlipsAvailable;//numFlips made in the animation
    int numFlipsMadeToUserRanking;
    #endregion

    public void Init()
    {

    }

    public void SetOverviewInstructions()
    {
        string mainText = "When using MindMix your job is to create the best <b>ranking</b> you can by <b>dragging tiles</b> up and down. Click 'Show Animation' to see an example.";
        topInstructionText.text = mainText;
    }

    public void SetOverviewInstructions2()
    {
        string mainText = "There's a catch: you're only allowed a <b>limited number of moves</b> (as shown in yellow) each round.\nThis means you must choose your moves carefully.";
        topInstructionText.text = mainText;
    }

    public void SetPolledInstructions1(int round, int responsesToLastRound, List<string> items, int numFlips, int flipsMadeToUserRanking)
    {
        //cache variables about this page for future knowledge
        this.numFlipsAvailable = numFlips;
        this.numFlipsMadeToUserRanking = flipsMadeToUserRanking;

        // The count of other users comes straight from the caller, which passes the number of
        // responses in the aggregation for the page.
        string mainText = string.Format("In <b>Round {0}</b> you created the above ranking.\nWe combined your ranking with <b>{1}</b> other random users' rankings to create a Swarm Ranking.", round, responsesToLastRound);
        topInstructionText.text = mainText;
    }

    /// <summary>
    /// Arguments of zero or less, including the -1 defaults, keep the cached values; the word is
    /// singular only for exactly 1, so 1 gives "1 move" and 0 gives "0 moves".
    /// </summary>
    public void SetPolledInstructions2(int numMovesMade = -1, int flipsAvailable = -1)
    {
        if (numMovesMade > 0)
        {
            this.numFlipsMadeToUserRanking = numMovesMade;
        }

        if (flipsAvailable > 0)
        {
            this.numFlipsAvailable = flipsAvailable;
        }
        string moveString = this.numFlipsAvailable.ToString() + " " + (numFlipsAvailable != 1 ? "moves" : "move");
        string prevMoveString = this.numFlipsMadeToUserRanking.ToString() + " " + (numFlipsMadeToUserRanking != 1 ? "MOVES" : "MOVE");
        string mainText = "Using no more than <b>" + moveString + "</b>, optimize the\norder of the Swarm Ranking ranking above.";
        topInstructionText.text = mainText;
    }

    public void SetDefaultInstructions(int numFlips)
    {
        string mainText = string.Format("Using no more than <b>{0} moves</b>, optimize the order of this list.", numFlips);
        topInstructionText.text = mainText;
    }

    public void SetIframeInstructions()
    {
        string mainText = "Take a look at the media window above. When you're ready to move on, click 'Continue'.";
        topInstructionText.text = mainText;
    }

    /// <summary>
    /// Hiding deactivates the whole game object, including the text.
    /// </summary>
    public void ToggleInstructions(bool show)
    {
        this.gameObject.SetActive(show);
    }
}

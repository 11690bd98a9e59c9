/*
 * Shows how many responses the next page still needs, recomputed each frame from the game state
 * given to SetActive.
 */
using UnityEngine;
using TMPro;

public class WaitScreenController : MonoBehaviour
{
    public TMP_Text waitText;
    GameStateInterface gameState;

    public void SetActive(bool active, GameStateInterface gameState)
    {
        this.gameState = gameState;
        gameObject.SetActive(active);
    }

    void Update()
    {
        // SetActive must have supplied a game state first. The count is taken for the page after
        // the active one.
        int numResponses = gameState.GetNumResponsesToPage(gameState.activePageID + 1);
        UpdateWaitScreenText(gameState.minResponsesToNextRound - numResponses, gameState.minResponsesToNextRound);
    }

    public void UpdateWaitScreenText(int remaining, int needed)
    {
        waitText.text = string.Format("Waiting for {0} more of {1} responses before the next round.", remaining, needed);
    }
}

/*
 * Holds a screen's three buttons. One call locks all three, and another unlocks only Submit.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonController : MonoBehaviour
{
    public Button beginButton;
    public Button getStartedButton;
    public Button submitButton;

    public void DisableAllButtons()
    {
        beginButton.interactable = false;
        getStartedButton.interactable = false;
        submitButton.interactable = false;
    }

    public void EnableControlButtons()
    {
        // Begin and Get Started keep whatever state they already had.
        submitButton.interactable = true;
    }
}

/*
 * Shows this screen by activating its GameObject when ShowNewRound is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewRoundScreenController : MonoBehaviour
{
    public void ShowNewRound()
    {
        gameObject.SetActive(true);
    }
}

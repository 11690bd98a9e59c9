/*
 * Toggles the attached AudioSource's mute on each pointer click and swaps which of two icons is
 * shown to match. Start applies the initial unmuted state so the icons and the audio agree from
 * the first frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MuteButton : MonoBehaviour, IPointerClickHandler
{
    public Image unmutedIcon;
    public Image mutedIcon;
    public AudioSource audioSource;
    public Color mutedColor, unmutedColor;

    bool muted = false;

    void Start()
    {
        UpdateDisplay();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        muted = !muted;
        UpdateDisplay();
    }

    /// <summary>
    /// Both branches set all three values, so icon visibility and audio never disagree.
    /// </summary>
    void UpdateDisplay()
    {
        if (muted)
        {
            unmutedIcon.gameObject.SetActive(false);
            mutedIcon.gameObject.SetActive(true);
            audioSource.mute = true;
        }
        else
        {
            unmutedIcon.gameObject.SetActive(true);
            mutedIcon.gameObject.SetActive(false);
            audioSource.mute = false;
        }
    }
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Timer for use for various closable events.
/// </summary>
public class Timer
{
    /// <summary>
    /// Uses Time.time, so it runs on scaled game time.
    /// </summary>
    float startTime;
    float numSeconds;

    public Timer(float _seconds)
    {
        startTime = Time.time;
        numSeconds = _seconds;
    }

    // Zero at the start, one when the full time has passed
    public float GetPercentComplete()
    {
        // Not clamped: the value goes above 1 once the time is up.
        return (Time.time - startTime) / numSeconds;
    }

    public bool IsFinished()
    {
        return (Time.time - startTime) > numSeconds;
    }

}

public class ListElementSettings
{
    public bool showPoints;
    public bool useFlipsNotMoves;
    public ListElementSettings(bool _showPoints, bool _useFlipsNotMoves = true)
    {
        showPoints = _showPoints;
        useFlipsNotMoves = _useFlipsNotMoves;
    }
}
public class ListElement : MonoBehaviour
{
    [Header("Settings")]
    public bool useReadout;
    [Header("Objects")]
    public new string name;
    public int rank;
    public bool useRankID;
    public TMP_Text frontLabel;
    public TMP_Text backLabel;
    public TMP_Text frontRank;
    public TMP_Text backRank;
    public RectTransform arrowParent;
    public TMP_Text effectLabel;
    public TMP_Text arrowReadout;
    public Image moveBackground;
    public Image arrowImage;
    public CanvasGroup moveReadout;
    public int startRank;
    private List<GameObject> drawnArrows = new List<GameObject>();
    public Color upArrowColor;
    public Color downArrowColor;
    public ListElementSettings settings;
    private Timer errorDecayTimer;
    public AudioClip flipSound;
    private AudioSource audioSource;

    public Image foregroundOverlay;

    ElementState state;
    public Color selectedColor;
    public Color unselectedColor;
    public Color errorColor;
    public Color movedColor;

    public Animation flipAnimations;

    private Transform originalParent;
    public bool hasBeenMoved;

    GameObject arrow;

    /// <summary>
    /// Initializes a ListElements with the given text and rank.
    /// </summary>
    /// <param name="_name">Text corresponding to the label on the element. usually the stimulus behind it.</param>
    /// <param name="_startRank">Where the element should start in a list.</param>
    public void Init(string _name, int _startRank, ListElementSettings _settings)
    {
        // Captured at Init. A different parent later shows the selected colour in UpdateColor.
        originalParent = this.transform.parent;
        name = _name;
        startRank = _startRank;
        rank = _startRank;
        settings = _settings;
        arrow = Resources.Load<GameObject>("Arrow");

        // Needs a scene object named "Audio Source" with an AudioSource; otherwise Find returns
        // null and this throws.
        audioSource = GameObject.Find("Audio Source").GetComponent<AudioSource>();

        // Rank equals startRank here, so no arrow is shown yet.
        UpdateRank(rank, true);
    }

    /// <summary>
    /// Updates the rank of the ListElement, optionally showing an arrow indicating where it has moved since the last call.
    /// </summary>
    /// <param name="newRank">New rank to set.</param>
    /// <param name="showArrows">Whether an arrow should be drawn indicating where this element has moved in the list.</param>
    public void UpdateRank(int newRank, bool showArrows, bool animate = false)
    {
        if (newRank < this.rank & animate)
        {
            AnimateFlipDown(newRank);
        }
        if (newRank > this.rank & animate)
        {
            AnimateFlipUp(newRank);
        }

        this.rank = newRank;
        UpdateLabels();
        if (showArrows)
            UpdateArrows();
    }

    void AnimateFlipUp(int newRank)
    {
        // Stopping first makes a repeated flip restart from the beginning.
        if (flipAnimations.isPlaying)
        {
            flipAnimations.Stop();
        }

        flipAnimations["Flip Up"].speed = 4f;
        flipAnimations.Play("Flip Up");

        if (this.transform.parent.name == "FlipChart Scroll View") // has to be in the flip chart area - aka not final list OR during the lerping sequence
        {
            audioSource.PlayOneShot(flipSound);
        }
    }

    void AnimateFlipDown(int newRank)
    {
        if (flipAnimations.isPlaying)
        {
            flipAnimations.Stop();
        }

        flipAnimations["Flip Down"].speed = 4f;
        flipAnimations.Play("Flip Down");

        if (this.transform.parent.name == "FlipChart Scroll View") // has to be in the flip chart area - aka not final list OR during the lerping sequence
        {
            audioSource.PlayOneShot(flipSound);
        }
    }
    /// <summary>
    /// Updates the text labels on the Element.
    /// </summary>
    void UpdateLabels()
    {
        frontLabel.text = name;
        backLabel.text = name;
        frontRank.text = rank.ToString();
    }

    /// <summary>
    /// Shows a small arrow under the element, indicating how many rows it has moved (0 if no arrow is drawn).
    /// </summary>
    void UpdateArrows()
    {
        // A negative value means a smaller rank number, shown with the up colour and no rotation.
        // Start 5, now 2 shows "3".
        int rankDiff = rank - startRank;

        if (rankDiff != 0)
        {
            arrowReadout.text = Mathf.Abs(rankDiff).ToString();
            moveBackground.color = rankDiff < 0 ? upArrowColor : downArrowColor;
            arrowImage.transform.rotation = Quaternion.Euler(0f, 0f, rankDiff < 0 ? 0f : 180f);
            moveReadout.alpha = 1f;
        }
        else
        {
            moveReadout.alpha = 0f;
            arrowReadout.text = "";
        }
    }



    /// <summary>
    /// Informs the ListElement that it might have violated lexicographic ordering and should flash red.
    /// </summary>
    /// <param name="errorPresent">Whether an error is present. Should flash red if true.</param>
    public void SetError(bool errorPresent)
    {
        state = errorPresent ? ElementState.error : ElementState.noError;
        if (errorPresent)
        {
            // The overlay fades from errorColor to unselectedColor over 1.5 seconds.
            errorDecayTimer = new Timer(1.5f);
        }
    }

    void UpdateColor()
    {

        if (state == ElementState.error)
        {
            if (errorDecayTimer.IsFinished())
            {
                state = ElementState.noError;
            }
            else
            {
                foregroundOverlay.color = Color.Lerp(errorColor, unselectedColor, errorDecayTimer.GetPercentComplete());
            }
        }

        else if (state == ElementState.noError)
        {
            // Being held under another parent takes precedence over the moved colour.
            if (this.transform.parent != originalParent)
            {
                foregroundOverlay.color = selectedColor;
            }
            else if (hasBeenMoved)
            {
                foregroundOverlay.color = movedColor;
            }

            else
            {
                foregroundOverlay.color = unselectedColor;
            }

        }
    }

    /// <summary>
    /// Must be started as a coroutine. The back label returns to normal when the roll starts, and
    /// the front label 2/speed seconds later.
    /// </summary>
    public IEnumerator AnimateChange(float delayToStart, float delayToUnColor, float speed)
    {
        GetComponent<Animation>()["RollOverTile2"].speed = speed;

        frontLabel.fontStyle = FontStyles.Bold;
        backLabel.fontStyle = FontStyles.Bold;
        yield return new WaitForSeconds(delayToStart);
        GetComponent<Animation>().Play("RollOverTile2");
        backLabel.fontStyle = FontStyles.Normal;
        yield return new WaitForSeconds(2f / speed);
        frontLabel.fontStyle = FontStyles.Normal;
    }

    private void Update()
    {
        UpdateColor();
    }
}

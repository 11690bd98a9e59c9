/*
 * A draggable knob that sets a value on a vertical scale through ScaledRankingController. Dragging
 * changes only its y, clamps the rank to the limits from SetMinMaxRank, and snaps the knob to the
 * position for that rank. Each frame it redraws a line to the linked tile's left edge and
 * refreshes its color and rank label. Init must follow OnEnable, which caches the line, label and
 * image components.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

using TMPro;

/// <summary>
/// The OnMouse callbacks below need a collider to receive mouse input.
/// </summary>
[RequireComponent(typeof(MeshCollider))]
public class Knob : MonoBehaviour
{
    public float rank;

    float minRank;
    float maxRank;

    float minPos;
    float maxPos;

    public bool freezeY;

    public GameObject tile;
    public Vector2 lineOffset;
    public Vector3 tileOffset;


    

    /// Dragging
    private Vector3 screenPoint;
    private Vector3 originalWorldPoint;
    private Vector3 currentWorldPoint;
    private Vector3 offset;

    private ScaledRankingController scaledRankingController;

    /* Visuals */
    public Color frozenColor;
    public Color selectedColor;
    public Color normalColor;
    Image knobImage;
    bool isDragging = false;
    UILineRenderer line;
    TMP_Text rankText;

    // Use this for initialization
    void OnEnable(){
        line = GetComponentInChildren<UILineRenderer>();
        rankText = GetComponentInChildren<TMP_Text>();
        knobImage = GetComponent<Image>();
    }

    public void Init(bool freeze, GameObject linkedObject, ScaledRankingController s){
        freezeY = freeze;
        // The linked object must have a child named Background, which is where the line is drawn
        // to.
        tile = linkedObject.transform.Find("Background").gameObject;
        scaledRankingController = s;
        DrawLine();
    }

    public void SetMinMaxRank(float _minRank, float _maxRank){
        maxRank = _maxRank;
        minRank = _minRank;
    }

    void DrawLine(){
        Vector2[] testPoints = new Vector2[2];
        testPoints[0] = Vector2.zero + lineOffset;

        // The end point takes the world x of the tile's left rect edge and the tile's world y,
        // adds tileOffset, and converts the result into the knob's local space, where the line
        // points live.
        testPoints[1] = (transform.InverseTransformPoint(new Vector3(  tile.transform.TransformPoint(new Vector3(tile.GetComponent<RectTransform>().rect.xMin, 0, 0)).x, tile.transform.position.y, 0) + tileOffset));

        line.Points = testPoints;
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        DrawLine();
        UpdateColor();
        UpdateRankText();
    }

    private void UpdateRankText(){
        if (freezeY){
            rankText.color = Color.white;
        } else {
            rankText.color = Color.black;
        }

        // Maps rank 0 to 1 and rank 1 to numItems; for example, rank 0.5 with 5 items shows 3.0.
        rankText.text = string.Format("{0:0.0}", (rank * (scaledRankingController.numItems - 1) + 1));
    }

    private void UpdateColor(){

        // The frozen color takes precedence over the selected color.
        if (freezeY){
            knobImage.color = frozenColor;
            return;
        }

        if (isDragging){
            knobImage.color = selectedColor;
            return;
        }

        knobImage.color = normalColor;
    }

    void OnMouseDown(){
        screenPoint = Camera.main.WorldToScreenPoint(gameObject.transform.position);
        originalWorldPoint = gameObject.transform.position;
        // The offset keeps the gap between the knob and the mouse point, so the knob doesn't jump
        // onto the cursor; screenPoint.z fixes the depth used for later conversions.
        offset = gameObject.transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z));
        isDragging = true;
    }

    void OnMouseDrag(){

        if (freezeY){
            return;
        }

        // x is locked to the press point, so only vertical mouse motion counts.
        Vector3 change = new Vector3(screenPoint.x, Input.mousePosition.y, screenPoint.z);
        currentWorldPoint = Camera.main.ScreenToWorldPoint(change) + offset;
        float newRank = scaledRankingController.GetScaledRank(currentWorldPoint);
        Debug.Log(string.Format("New rank: {0}", newRank));

        newRank = Mathf.Max(Mathf.Min(newRank, maxRank), minRank);

        Vector3 pos = scaledRankingController.GetLocationFromRank(newRank);
        // Only y comes from the scale; x is kept and z becomes 0.
        transform.position = new Vector3(transform.position.x, pos.y);
    }

    void OnMouseUp(){
        isDragging = false;
    }

    void OnDrawGizmos(){
        // Draws, in the editor, the path from the drag start to the latest drag point.
        Gizmos.DrawLine(originalWorldPoint, currentWorldPoint);
    }
}

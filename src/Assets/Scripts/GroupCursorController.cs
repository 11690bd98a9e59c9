/*
 * Plays back a scripted cursor that shows how a list is reordered by dragging its tiles.
 * ReorderList or ReorderListV2 plans every move up front, and AddMovements turns each move into
 * waypoints appended to CursorTrajectoryQueue, with a rest-position waypoint at the start and at
 * the end. Each frame Update advances the queue and places the cursor image at the interpolated
 * point. It also turns changes in the head waypoint's dragging flag into synthetic pointer and
 * drag events, sent to the tile under the cursor. When the queue drains, it fires the animator's
 * finish trigger and the assigned button becomes interactable.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// One waypoint: the cursor travels to endPosition using a speed multiplier, and dragging says
/// whether a drag is held on the way. The waypoint can't be left until minDelayToEnd seconds after
/// startTime.
/// </summary>
[System.Serializable]
public class CursorTrajectoryItem
{
    public Vector3 endPosition;
    public bool dragging;
    public float speed;
    public float minDelayToEnd;
    public float startTime;

    public CursorTrajectoryItem(Vector3 _endPosition, bool _drag, float _speed, float _minDelayToEnd = 0f){
        endPosition = _endPosition;
        dragging = _drag;
        speed = _speed;
        minDelayToEnd = _minDelayToEnd;

        // The start is logged again when the item reaches the head of the queue, so for queued
        // items the delay counts from that moment, not from construction.
        LogStart();

    }

    public void LogStart(){
        startTime = Time.fixedTime;
    }

    public bool IsAfterMinTime(){
        // Strictly greater, so even a zero delay needs fixed time to move past the logged start.
        return Time.fixedTime > (startTime + minDelayToEnd);
    }
}

/// <summary>
/// Ordered waypoints consumed from the front. lastPosition and lastStartTime describe the segment
/// being interpolated, and currentPosition is the last computed cursor point.
/// </summary>
[System.Serializable]
public class CursorTrajectoryQueue
{
    public float speed;
    public List<CursorTrajectoryItem> trajectory;
    public Animator animator;

    private Vector3 lastPosition;
    private float lastStartTime;
    
    private Vector3 currentPosition;

    /// <summary>
    /// Must run before UpdatePosition so that the first segment starts from startPosition.
    /// </summary>
    public void Init(Vector3 startPosition){
        currentPosition = startPosition;
        ResetTrackers();
    }

    public Vector3 UpdatePosition(){

        MaybeIncrementTrajectoryGoal();

        if (trajectory.Count <= 0){
            return currentPosition;
        }

        //Introduce LERP Position update
        float adjustedSpeed = speed * trajectory[0].speed / ((lastPosition - GetNextPosition()).magnitude + 0.1f);
        // SmoothStep clamps its parameter, so step becomes exactly 1 once enough time passes. Lerp
        // then returns the end point itself, which lets the equality test in
        // MaybeIncrementTrajectoryGoal succeed.
        float step = Mathf.SmoothStep(0f, 1f, (Time.time-lastStartTime) * adjustedSpeed);
        currentPosition = Vector3.Lerp(lastPosition, GetNextPosition(), step);

        return currentPosition;
    }

    private void MaybeIncrementTrajectoryGoal(){
        // The head is dropped only once the cursor sits on its end point and its delay has passed.
        // A waypoint whose end equals the previous one is reached almost at once, so it acts as a
        // timed pause.
        if (trajectory.Count > 0 && currentPosition == trajectory[0].endPosition && trajectory[0].IsAfterMinTime()){
            trajectory.RemoveAt(0);
            // The next segment starts from where the cursor is now, with a fresh start time.
            ResetTrackers();
            if (trajectory.Count > 0){
                trajectory[0].LogStart();
            } else {
                // Fires once, when the last waypoint is consumed, so animator must be assigned
                // before then.
                animator.SetTrigger("Finish Animation");
            }
        }
    }

    private void ResetTrackers(){
        lastStartTime = Time.time;
        lastPosition = currentPosition;
    }

    private Vector3 GetNextPosition(){
        return trajectory[0].endPosition;
    }

    public Vector3 GetCurrentPosition(){
        return currentPosition;
    }
}

public class GroupCursorController : MonoBehaviour
{
    //Every movement operates on a calculated list of cursor actions
    public Vector3 offset;
    public Vector3 restPosition;
    public Vector3 gantryDraggingOffset;

    /// <summary>
    /// Selects the greedy planner in ReorderListV2 over the front-to-back pass in ReorderList.
    /// </summary>
    public bool useV2Order = true;

    public GroupCursorMode mode = GroupCursorMode.cursor;

    private Button enableOnFinishButton;
    private Animator animator;

    /// <summary>
    /// True between the synthetic begin-drag and end-drag events, so each press and release is sent
    /// only once.
    /// </summary>
    [SerializeField] private bool isDragging = false;
    private GameObject draggingObject;
    public CursorTrajectoryQueue trajectoryQueue = new CursorTrajectoryQueue();

    private GameObject cursor;

    /// <summary>
    /// ballisticSpeed and fineSpeed are speed multipliers for the long approach and for the final
    /// correction onto the target.
    /// </summary>
    public float ballisticSpeed = 10;
    public float fineSpeed = 2;
    public float restTime = 0.5f;
    /// <summary>
    /// Radius of the random miss on ballistic moves in cursor mode.
    /// </summary>
    public float ballisticError = 3;

    public float gantryScale = 1;

    public GraphicRaycaster graphicRaycaster;
    public Sprite gantrySprite;
    public Sprite gantryOpenSprite;
    public Sprite cursorSprite;




    // Start is called before the first frame update
    void Start()
    {
        // GetComponentInChildren also checks this object itself, so the first Image found becomes
        // the moving cursor.
        cursor = GetComponentInChildren<Image>().gameObject;
        
        trajectoryQueue.Init(restPosition);

    }

    // Update is called once per frame
    void Update()
    {
        MoveAlongTrajectory();
        MaybeSetButtonActive();
    }

    private void MaybeSetButtonActive(){
        // This only ever enables the button, and it runs every frame while the queue is empty.
        if (enableOnFinishButton != null && trajectoryQueue.trajectory.Count == 0){
            enableOnFinishButton.interactable = true;
        }
    }

    public void SetMode(GroupCursorMode _mode){
        mode = _mode;

        if (mode == GroupCursorMode.cursor){
            // Cursor mode pins the image at its top-left corner; gantry mode below pins it at the
            // middle of its left edge.
            cursor.GetComponent<RectTransform>().pivot = new Vector2(0, 1);
            cursor.GetComponent<RectTransform>().localScale = 0.6f * Vector3.one;
            cursor.GetComponent<Image>().sprite = cursorSprite;
        }

        if (mode == GroupCursorMode.gantry){
            cursor.GetComponent<RectTransform>().pivot = new Vector2(0, 0.5f);
            cursor.GetComponent<RectTransform>().localScale = gantryScale * Vector3.one;
            cursor.GetComponent<Image>().sprite = gantrySprite;
        }
    }

    public void DemonstrateReorder(
        List<ListElement> listElements,
        List<string> oldOrder,
        List<string> newOrder,
        Button _enableOnFinishButton,
        Animator _animator)
    {
        animator = _animator;
        // Uses a 2.5 second hold at the rest position before the first move.
        ReorderList(listElements, oldOrder, newOrder, _enableOnFinishButton, animator, 2.5f);
    }

    /// <summary>
    /// Greedy planner. While the working order differs from desiredOrder, it tries moving each
    /// misplaced item straight to its desired index, scores each result with
    /// ListController.CalculateFlips, moves the best item and queues its cursor movements. Expects
    /// desiredOrder to be a permutation of oldOrder with distinct items, and listElements to hold
    /// the on-screen slots by index. Returns the number of moves queued.
    /// </summary>
    public int ReorderListV2(
        List<ListElement> listElements,
        List<string> oldOrder,
        List<string> desiredOrder,
        Button _enableOnFinishButton,
        Animator _animator, 
        float startDelay = 1)
    {
        enableOnFinishButton = _enableOnFinishButton;
        trajectoryQueue.animator = _animator;

        string msg = "REORDERING: \n\n OLD: \n";
        
        Vector3 moveStartPos;
        Vector3 moveEndPos;

        foreach (string s in oldOrder){
            msg += s + "\n";
        }

        msg += "\nDESIRED NEW: \n";
        foreach (string s in desiredOrder){
            msg += s + "\n";
        }

        Debug.Log(msg);

        // The first waypoint holds at the rest position for startDelay seconds before any move.
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(restPosition, false, ballisticSpeed, startDelay));

        List<string> orderWorkingCopy = new List<string>();
        foreach (string item in oldOrder){
            orderWorkingCopy.Add(item);
        }

        List<string> orderingPotential = new List<string>();

        int minFlips;
        string bestItemToMove;

        List<float> minFlipsList = new List<float>();

        int numMoves = 0;

        while (!orderWorkingCopy.SequenceEqual(desiredOrder)){

            //Set this reorder limit to n+1 so you are guaranteed to find a reorder down path.
            minFlips = ListController.CalculateFlips(orderWorkingCopy, desiredOrder) + 1;
            bestItemToMove = "";

            for (int i = 0; i < orderWorkingCopy.Count; i++){
                if (orderWorkingCopy[i] != desiredOrder[i]){
                    orderingPotential.Clear();

                    //Move this item into its new place in orderworkingcopy, calculate flips to desired order, and save.

                    foreach (string o in orderWorkingCopy){
                        orderingPotential.Add(o);
                    }

                    orderingPotential.Remove(orderWorkingCopy[i]);
                    // The candidate goes directly to its index in desiredOrder. For example,
                    // working [C,A,B] toward [A,B,C] tries C at index 2, giving [A,B,C].
                    orderingPotential.Insert(desiredOrder.IndexOf(orderWorkingCopy[i]), orderWorkingCopy[i]);

                    {
                        //extra weight on steps moved from start to end. (Avoid long-distance passes.)
                        float extraWeight = ListController.CalculateFlips(orderingPotential, desiredOrder);

                        // Displacement divided by 100 is subtracted, so of two candidates with
                        // equal flips, the one moved farther scores slightly lower. Moving C from
                        // 0 to 2 in the example scores 0 - 0.02.
                        extraWeight -= (Mathf.Abs(desiredOrder.IndexOf(orderWorkingCopy[i])-i)/100.0f);

                        minFlipsList.Add(extraWeight);

                        // The test is <= and minFlips is rounded back to an integer, so the
                        // fraction matters only within one comparison. Candidates scoring 2.98 and
                        // then 2.99 both pass against 3, and the later one is kept.
                        if (extraWeight <= minFlips){
                            bestItemToMove = orderWorkingCopy[i];
                            minFlips = (int) Mathf.Round(extraWeight);
                        }
                    }
                }
            }

            {
                //Get location of the element that is not in place
                int oldPos = orderWorkingCopy.FindIndex(o => o == bestItemToMove);
                {
                    //Get the desired location of the element that is not in place
                    int newPos = desiredOrder.FindIndex(o => o == bestItemToMove);
                    {
                        // Slot positions are read now, at planning time. The start is the slot the
                        // item occupies in the working order, and the end is the slot at its
                        // desired index.
                        moveStartPos = listElements[oldPos].transform.position + offset;
                        {
                            moveEndPos = listElements[newPos].transform.position + offset;

                            AddMovements(moveStartPos, moveEndPos);

                            orderWorkingCopy.Remove(bestItemToMove);
                            // The next pass plans from the order left after this move.
                            orderWorkingCopy.Insert(desiredOrder.IndexOf(bestItemToMove) ,bestItemToMove);

                            numMoves++;
                        }
                    }
                }
            } 
        }

        // The final waypoint returns the cursor to rest with no extra hold.
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(restPosition, false, ballisticSpeed, 0f));

        return numMoves;
    }

    /// <summary>
    /// Front-to-back pass: for each index i, it finds desiredOrder[i] in the working order and
    /// moves it to i if it isn't there. Earlier indices are already placed, so each item comes from
    /// i or later. Example: [B,C,A] to [A,B,C] moves A from 2 to 0, then finds B and C in place,
    /// and returns 1.
    /// </summary>
    public int ReorderList(
        List<ListElement> listElements,
        List<string> oldOrder,
        List<string> desiredOrder,
        Button _enableOnFinishButton,
        Animator _animator, float startDelay = 1)
    {
        if (useV2Order){
            return ReorderListV2(listElements, oldOrder, desiredOrder, _enableOnFinishButton, _animator, startDelay);
        }

        int numMoves = 0;
        enableOnFinishButton = _enableOnFinishButton;
        trajectoryQueue.animator = _animator;

        string msg = "REORDERING: \n\n OLD: \n";
        
        Vector3 moveStartPos;
        Vector3 moveEndPos;

        foreach (string s in oldOrder){
            msg += s + "\n";
        }

        msg += "\nDESIRED NEW: \n";
        foreach (string s in desiredOrder){
            msg += s + "\n";
        }

        Debug.Log(msg);

        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(restPosition, false, ballisticSpeed, startDelay));

        List<string> workingOrder = new List<string>();
        foreach (string item in oldOrder){
            workingOrder.Add(item);
        }


        for (int i = 0; i < desiredOrder.Count; i++){


            int oldPos = workingOrder.FindIndex(o => o == desiredOrder[i]);
            
            if (oldPos != i){
                moveStartPos = listElements[oldPos].transform.position + offset;
                moveEndPos = listElements[i].transform.position + offset;

                AddMovements(moveStartPos, moveEndPos);

                workingOrder.RemoveAt(oldPos);
                workingOrder.Insert(i, desiredOrder[i]);

                numMoves++;
            }    
        }

        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(restPosition, false, ballisticSpeed, 0f));

        return numMoves;
    }

    private Vector3 GetInitialError(){
        if (mode == GroupCursorMode.cursor){
            // Each call draws a new offset inside a sphere of radius ballisticError, z included,
            // so every approach misses differently.
            return Random.insideUnitSphere * ballisticError;
        }

        // Gantry mode uses a fixed offset instead of a random one.
        return gantryDraggingOffset;
    }

    /// <summary>
    /// Appends the waypoints for one drag: a ballistic approach near startPosition, a fine
    /// correction onto it, and a press held for restTime. Then come travel while dragging to near
    /// endPosition, a fine correction, and a release held for restTime. Gantry mode adds a move to
    /// the offset after the press and after the release, giving eight waypoints instead of six.
    /// </summary>
    private void AddMovements(Vector3 startPosition, Vector3 endPosition){

        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(startPosition + GetInitialError(), false, ballisticSpeed));

        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(startPosition, false, fineSpeed));
        // Same position as the previous waypoint, so the cursor stays put while the dragging flag
        // turning true triggers the press.
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(startPosition, true, fineSpeed, restTime));

        if (mode == GroupCursorMode.gantry){
            trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(startPosition + GetInitialError(), true, fineSpeed));
        }

        // Dragging is true on this leg, so drag events are sent throughout the long move.
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(endPosition + GetInitialError(), true, ballisticSpeed));
        

        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(endPosition, true, fineSpeed));
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(endPosition, false, fineSpeed, restTime));

        if (mode == GroupCursorMode.gantry){
            trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(endPosition + GetInitialError(), false, fineSpeed));
        }
    }

    /// <summary>
    /// Moves the cursor, then turns the head waypoint's dragging flag into pointer events. A rising
    /// flag raycasts for a tile and starts a drag, a falling flag ends it, and a flag that stays
    /// true sends a drag event every frame.
    /// </summary>
    public void MoveAlongTrajectory(){

        cursor.transform.position = trajectoryQueue.UpdatePosition();

        if (trajectoryQueue.trajectory.Count > 0 && trajectoryQueue.trajectory[0].dragging && !isDragging){

            List<RaycastResult> results = new List<RaycastResult>();

            // Hits count only when more than one graphic is hit, and only hits whose parent is
            // tagged Tile are taken, with the last such hit winning. If none matches,
            // draggingObject keeps its previous value.
            graphicRaycaster.Raycast(GetPointerEventData(true), results);
            if (results.Count > 1){
                string hits = string.Format("List of {0} Hits: ", results.Count);
                foreach(RaycastResult item in results) {
                    hits += "\n" + item.gameObject.name;
                    if (item.gameObject.transform.parent.tag == "Tile"){
                        draggingObject = item.gameObject.transform.parent.gameObject;
                    }
                }
            }

            // Enter, down and begin-drag go in the order a real pointer produces them, each as a
            // fresh event at the cursor's screen position.
            ExecuteEvents.Execute(draggingObject, GetPointerEventData(true), ExecuteEvents.pointerEnterHandler);
            ExecuteEvents.Execute(draggingObject, GetPointerEventData(true), ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(draggingObject, GetPointerEventData(true), ExecuteEvents.beginDragHandler);
            
            isDragging = true;
            Debug.Log("Dragging!");
        } else if (trajectoryQueue.trajectory.Count > 0 && !trajectoryQueue.trajectory[0].dragging && isDragging){
            
            ExecuteEvents.Execute(draggingObject, GetPointerEventData(true), ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(draggingObject, GetPointerEventData(true), ExecuteEvents.endDragHandler);

            isDragging = false;
        } else if (isDragging){
            ExecuteEvents.Execute(draggingObject, GetPointerEventData(true), ExecuteEvents.dragHandler);
        }

        // In gantry mode the closed sprite shows while dragging and the open sprite shows
        // otherwise.
        if (mode == GroupCursorMode.gantry){
            if (isDragging){
                cursor.GetComponent<Image>().sprite = gantrySprite;
            } else {
                cursor.GetComponent<Image>().sprite = gantryOpenSprite;
            }
        }
    }

    /// <summary>
    /// With screenPosition set, the cursor's world point is projected through the main camera;
    /// otherwise the world position is used as it is. Every call here passes true.
    /// </summary>
    private PointerEventData GetPointerEventData(bool screenPosition = false){
        PointerEventData p = new PointerEventData(EventSystem.current);

        if (screenPosition){
            p.position = Camera.main.WorldToScreenPoint(cursor.transform.position);
        } else {
            p.position = cursor.transform.position;
        }
        return p;
    }
}

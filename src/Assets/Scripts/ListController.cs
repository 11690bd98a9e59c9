/*
 * Runs a reorderable ranking list of ListElement children. It builds the children from a list of
 * names and reads their sibling order into currentOrder every frame. After a drop is flagged, it
 * records the new order in a MoveHistoryLog, renumbers ranks and redraws the counter, and undoes
 * or pulls back moves that exceed counter.maxFlips. It has two scoring modes: flips, the total
 * forward displacement against the original order, and moves, the number of elements dropped in
 * the current history. Init or LoadNewList must run before Update does any work, because
 * originalOrder and moveHistory are created there.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.UI.Extensions.ReorderableList;
using System;
using System.Linq;

public class ListController : MonoBehaviour
{
    /// <summary>
    /// Kept in creation order, not display order; the displayed order comes from the sibling order
    /// under this transform.
    /// </summary>
    private List<ListElement> listElements = new List<ListElement>();
    /// <summary>
    /// Names in the order the list was built; flip counts and CalculateNumToFlip compare against
    /// this.
    /// </summary>
    private List<string> originalOrder;
    private List<string> currentOrder;
    /// <summary>
    /// Defers handling of a drop to the next Update, where currentOrder is first re-read from the
    /// children.
    /// </summary>
    private bool logMoveNextFrame;
    public Button undoButton;
    public ListElement listElementPrefab;
    /// <summary>
    /// Applies in flip mode only. When true, an over-limit move is recorded and then undone whole.
    /// When false, the dropped element is slid back by the excess, and only if enforceFlipLimit is
    /// set.
    /// </summary>
    public bool illegalMoveReverts;
    private bool useFlips;

    public bool enforceFlipLimit;

    public CounterController counter;
    ListElement lastDroppedElement;

    public MoveHistoryLog moveHistory;

    /// <summary>
    /// While above zero, UpdateLabels renumbers ranks without flip animations; Update lowers it by
    /// one each frame.
    /// </summary>
    public int framesToNotAnimate = 0;

    /// <summary>
    /// If not otherwise set, instantiates a new ListElement GameObject for each string in the input, in the order they appear in the list.
    /// Reinitializes ListElements, if they are present in the editor.
    /// </summary>
    /// <param name="objects">List of strings for objects to use to label ListElements. Determines initial list ordering of objects.</param>
    public void Init(List<string> objects, bool showPoints, bool useFlipsNotMoves)
    {
        useFlips = useFlipsNotMoves;
        ListElementSettings ls = new ListElementSettings(showPoints, useFlipsNotMoves);
        // Clearing runs first so no old elements remain when the new ones are instantiated.
        DestroyAllListElements();
        CreateListElements(objects, ls);

    }

    void DestroyAllListElements()
    {
        foreach (ListElement l in this.transform.GetComponentsInChildren<ListElement>())
        {
            Destroy(l.gameObject);
        }
        foreach (ListElement l in listElements)
        {
            Destroy(l.gameObject);
        }

        listElements.Clear();
        // Also removes any ListElement that has been reparented elsewhere under this object's
        // parent and is no longer a child of this transform.
        foreach (ListElement l in this.transform.parent.GetComponentsInChildren<ListElement>())
        {
            Destroy(l.gameObject);
        }

    }

    void CreateListElements(List<string> itemNames, ListElementSettings settings)
    {
        listElements = new List<ListElement>();
        for (int i = 0; i < itemNames.Count; i++)
        {
            ListElement l = Instantiate(listElementPrefab, this.transform);

            // Ranks are 1-based, so the first name gets rank 1.
            l.Init(itemNames[i], i + 1, settings);
            listElements.Add(l);
        }
        // Both fields refer to the caller's list until Update replaces currentOrder with a newly
        // built list.
        originalOrder = itemNames;
        currentOrder = itemNames;

        // The new history holds only the starting order, so CanUndo stays false until a different
        // order is added.
        moveHistory = new MoveHistoryLog(originalOrder);
    }

    public void LoadNewList(List<string> currentItems, bool showPoints)
    {
        DestroyAllListElements();
        // Keeps the flip-or-move mode from the last Init.
        ListElementSettings ls = new ListElementSettings(showPoints, useFlips);
        CreateListElements(currentItems, ls);
    }

    public void MaybeLogMove()
    {
        // The flag is cleared before any work is done, so each flagged drop is processed once.
        if (logMoveNextFrame)
        {
            logMoveNextFrame = false;
            UpdateLabels();
            if (useFlips)
            {
                // UpdateFlipCount also refreshes currentOrder and redraws the counter.
                int flips = UpdateFlipCount();
                if (!illegalMoveReverts)
                {
                    // The excess is trimmed before recording. RevertIllegalMove reassigns
                    // currentOrder, so the trimmed order is what gets stored.
                    MaybeRevertFlips(flips);
                    moveHistory.MaybeAddMove(currentOrder);
                }

                else
                {
                    // The order is recorded first so that Undo pops this same entry and restores
                    // the previous order.
                    moveHistory.MaybeAddMove(currentOrder);
                    if (IsIllegalState())
                        Undo();
                }
            }
            else
            {
                // While an element sits outside this transform the child count is lower than the
                // original count, and the drop is not recorded.
                if (currentOrder.Count == originalOrder.Count)
                {


                    // Passing the dropped element lets HasItemBeenMoved mark it as moved for as
                    // long as this entry stays in the history.
                    moveHistory.MaybeAddMove(currentOrder, lastDroppedElement);

                    // Labels are refreshed before the check so that hasBeenMoved, and therefore
                    // GetMoveCount, includes this drop.
                    UpdateLabels();
                    if (IsIllegalState())
                    {
                        Undo();
                    }
                    // Runs again because an undo pops the entry and can clear hasBeenMoved for the
                    // dropped element.
                    UpdateLabels();
                    UpdateMoveCount();


                }
            }
            undoButton.interactable = moveHistory.CanUndo();
        }
    }

    public void MaybeRevertFlips(int numFlips)
    {
        if (enforceFlipLimit)
        {
            RevertFlips(numFlips);
        }

    }

    public void LogMoveNextFrame(ReorderableListEventStruct s)
    {
        // Only the ListElement on the dropped object is kept, for RevertIllegalMove and the move
        // history.
        lastDroppedElement = s.DroppedObject.GetComponent<ListElement>();
        logMoveNextFrame = true;
    }

    public void LogMoveNextFrame(ListElement droppedListElement)
    {
        lastDroppedElement = droppedListElement;
        logMoveNextFrame = true;
    }

    public void LogMoveNextFrame()
    {
        logMoveNextFrame = true;
    }

    public void SetNoFlipFrames(int n)
    {
        framesToNotAnimate = n;
        Debug.Log("No flip: ");
    }

    public void UpdateLabels()
    {
        int i = 1;
        // Ranks follow the current sibling order starting at 1, and animate only when
        // framesToNotAnimate has reached zero.
        foreach (ListElement l in this.GetComponentsInChildren<ListElement>())
        {
            l.UpdateRank(i, true, framesToNotAnimate == 0);
            i++;
        }

        if (!useFlips)
        {
            foreach (ListElement l in listElements)
            {
                // In move mode an element counts as moved while any remaining history entry names
                // it as dropped, so an undo can unmark it.
                l.hasBeenMoved = moveHistory.HasItemBeenMoved(l);
            }
        }
    }

    void Update()
    {
        // Builds a new list of names every frame, so currentOrder never aliases originalOrder
        // after the first Update.
        currentOrder = GetComponentsInChildren<ListElement>().ToList().Select(o => o.name).ToList();
        MaybeLogMove();

        if (framesToNotAnimate > 0)
        {
            framesToNotAnimate -= 1;
        }

    }

    int CalculateCurrentFlips()
    {
        return CalculateFlips(originalOrder, currentOrder);
    }
    /// <summary>
    /// Adds up how many places each item of order1 has moved toward the end in order2; backward
    /// moves add nothing. Example: [A,B,C] to [C,A,B] gives A 0→1 plus B 1→2, a total of 2. A name
    /// missing from order2 gives index -1 and adds nothing.
    /// </summary>
    public static int CalculateFlips(List<string> order1, List<string> order2)
    {
        int flips = 0;
        for (int i = 0; i < order1.Count; i++)
        {
            int newLoc = order2.FindIndex(o => o == order1[i]);
            if (newLoc > i)
            {
                flips += newLoc - i;
            }
        }
        return flips;
    }
    public int UpdateFlipCount(bool dragging = false)
    {
        if (useFlips)
        {
            this.currentOrder = GetCurrentOrder();
            int flips = CalculateCurrentFlips();
            counter.RedrawFlips(flips);
            return flips;
        }
        else
        {
            return UpdateMoveCount(dragging);
        }
    }

    public int UpdateMoveCount(bool dragging = false)
    {
        // When dragging is true, the drag in progress counts as one extra move.
        int moves = GetMoveCount() + (dragging ? 1 : 0);
        counter.RedrawFlips(moves);
        return moves;
    }

    public int GetMoveCount()
    {
        int numMoved = 0;
        foreach (ListElement l in listElements)
        {
            if (l.hasBeenMoved)
            {
                numMoved += 1;
            }
        }
        return numMoved;
    }

    public List<string> GetMovedItems()
    {
        List<string> movedItems = new List<string>();
        foreach (ListElement l in listElements)
        {
            // Names are deduplicated, so each moved item appears once.
            if (l.hasBeenMoved && !movedItems.Contains(l.name))
            {
                movedItems.Add(l.name);
            }
        }

        return movedItems;
    }

    /// <summary>
    /// Reverts the lastDroppedElement to a position that's closer to the original order.
    /// </summary>
    /// <param name="numFlips">The number of flips in the current order</param>
    void RevertFlips(int numFlips)
    {
        // Example: numFlips 5 with maxFlips 3 gives an excess of 2, and the element is moved back
        // 2 places.
        int numFlipsOver = numFlips - counter.maxFlips;
        if (numFlipsOver > 0)
        {
            RevertIllegalMove(numFlipsOver);
        }
    }

    public bool IsIllegalState()
    {
        if (enforceFlipLimit)
        {
            if (useFlips)
            {
                currentOrder = GetCurrentOrder();
                return (CalculateCurrentFlips() > counter.maxFlips);
            }
            else
            {
                return GetMoveCount() > counter.maxFlips;
            }
        }
        else
        {
            return false;
        }
    }

    void RevertIllegalMove(int exceededFlipsBy)
    {
        // The position comes from the newest history entry, which is still the order before this
        // drop because the move is recorded after the revert.
        int originalIndex = moveHistory.GetCurrentMove().FindIndex(o => o == lastDroppedElement.name);
        int currentIndex = currentOrder.FindIndex(o => o == lastDroppedElement.name);
        Debug.Log(string.Format("Original location: {0}, Current Location: {1}", originalIndex, currentIndex));
        // The element steps back toward its earlier position by the excess. Example: moved from
        // index 1 to index 5 with an excess of 2, it lands at index 3.
        int newSiblingIndex = currentIndex > originalIndex ? currentIndex - exceededFlipsBy : currentIndex + exceededFlipsBy;
        lastDroppedElement.gameObject.transform.SetSiblingIndex(newSiblingIndex);
        // Re-read right after the sibling change so the labels and flip count use the adjusted
        // order.
        currentOrder = GetComponentsInChildren<ListElement>().ToList().Select(o => o.name).ToList();

        UpdateLabels();
        UpdateFlipCount();


    }


    public void AnimateNewRound(float baseDelay, float delayPerElement, float delayToEnd, float speed)
    {
        int numAnimations = 0;
        string lastElementFlipped = "";
        foreach (ListElement l in listElements)
        {
        }
        if (numAnimations > 0)
        {
            ScrollRect s = GetComponentInParent<ScrollRect>();
            RectTransform parentRect = GetComponentInParent<RectTransform>();
            RectTransform thisRect = GetComponent<RectTransform>();
            if (thisRect.rect.height > parentRect.rect.height)
            {
                listElements.FindIndex(o => o.name == lastElementFlipped);
                Debug.Log("todo: animate scrollbar");
            }
        }
    }

    /// <summary>
    /// Counts the positions whose name differs from the original at the same index. Example:
    /// [A,B,C] to [B,A,C] gives 2.
    /// </summary>
    public int CalculateNumToFlip()
    {
        currentOrder = GetCurrentOrder();
        int numToFlip = 0;
        for (int i = 0; i < currentOrder.Count; i++)
        {
            if (currentOrder[i] != originalOrder[i])
            {
                numToFlip += 1;
            }
        }
        return numToFlip;
    }

    public void Undo()
    {
        // The history pops its newest entry unless only the starting order remains, then returns
        // the order now on top.
        List<string> newOrder = moveHistory.Undo();

        undoButton.interactable = moveHistory.CanUndo();
        for (int i = 0; i < newOrder.Count; i++)
        {
            // Setting sibling indices in ascending order makes the children match newOrder,
            // looking each element up by name.
            this.listElements.Find(o => o.name == newOrder[i]).transform.SetSiblingIndex(i);
        }

        currentOrder = newOrder;

        UpdateLabels();
        UpdateFlipCount();


    }

    /// <summary>
    /// Returns the live list, not a copy.
    /// </summary>
    public List<string> GetCurrentOrder()
    {
        return currentOrder;
    }

    public List<ListElement> GetListElements()
    {
        return listElements;
    }
}

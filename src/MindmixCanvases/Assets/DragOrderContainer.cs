/*
 * Tracks which child object is being dragged, or null when none is.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragOrderContainer : MonoBehaviour
{
    public GameObject objectBeingDragged { get; set; }

    void Awake()
    {
        objectBeingDragged = null;
    }

}

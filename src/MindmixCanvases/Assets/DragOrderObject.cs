/*
 * Makes a UI object draggable along the vertical axis only: it follows the pointer's y position
 * and keeps its own x and z. At drag start it registers itself as the object being dragged on its
 * parent container, and at drag end it clears that entry only if it still names this object.
 */
using Mirror;
using UnityEngine;
using UnityEngine.EventSystems;

public class DragOrderObject : MonoBehaviour, IPointerEnterHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    ListController listController;
    DragOrderContainer container;
    GameObject overlayCopy;



    // Start is called before the first frame update
    void Start()
    {
        listController = GetComponentInParent<ListController>();
        container = GetComponentInParent<DragOrderContainer>();

    }



    public void OnBeginDrag(PointerEventData eventData)
    {
        container.objectBeingDragged = gameObject;
    }

    public void OnDrag(PointerEventData data)
    {
        transform.position = new Vector3(transform.position.x, data.position.y, transform.position.z);



    }

    public void OnEndDrag(PointerEventData eventData)
    {

        // The check keeps an object that did not start the drag from clearing another object's
        // registration.
        if (container.objectBeingDragged == gameObject)
        {
            container.objectBeingDragged = null;
        }


    }

    public void OnPointerEnter(PointerEventData eventData)
    {

    }
}

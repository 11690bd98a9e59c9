// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems), TextMeshPro (TMPro) and the
// Unity UI Extensions (UnityEngine.UI.Extensions): plain widgets, layout, raycasts, pointer events and the
// reorderable list whose tiles move under pointer drags.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI.Extensions.ReorderableList;

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class InputField : MonoBehaviour
    {
        public string text;
    }

    public class Slider : MonoBehaviour
    {
        public float value;
    }

    public class Toggle : MonoBehaviour
    {
        public bool isOn;
    }

    public class ScrollRect : MonoBehaviour
    {
    }

    public class CanvasGroup : MonoBehaviour
    {
        /// <summary>
        /// Only a value here, while Unity's group also fades every graphic beneath it by this
        /// alpha.
        /// </summary>
        public float alpha = 1;
    }

    // Places its active children top-down by sibling index: rect heights plus spacing.
    public class VerticalLayoutGroup : MonoBehaviour
    {
        public float spacing;

        void LateUpdate()
        {
            Rebuild();
        }

        /// <summary>
        /// Unlike Unity's group, which also applies padding, child alignment and child sizing, this
        /// stub only stacks the children centered at x zero.
        /// </summary>
        internal void Rebuild()
        {
            float top = 0;
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeSelf)
                    continue;
                float height = ((RectTransform)child).rect.height;
                child.localPosition = new Vector3(0, -(top + height / 2), child.localPosition.z);
                top += height + spacing;
            }
        }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
                return;
            foreach (VerticalLayoutGroup group in layoutRoot.GetComponentsInChildren<VerticalLayoutGroup>())
                group.Rebuild();
        }
    }

    // Hits the active Images under it whose rect, placed at their position, holds the pointer.
    public class GraphicRaycaster : MonoBehaviour
    {
        /// <summary>
        /// Unity's raycaster tests every Graphic marked as a raycast target and sorts the hits
        /// front to back, while this stub checks only Images, skips one on its own object and
        /// appends hits unsorted.
        /// </summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            foreach (Image image in GetComponentsInChildren<Image>())
            {
                Vector2 local = (Vector3)eventData.position - image.transform.position;
                if (image.gameObject != gameObject && ((RectTransform)image.transform).rect.Contains(local))
                    resultAppendList.Add(new RaycastResult { gameObject = image.gameObject });
            }
        }
    }

    public class ReorderableList : MonoBehaviour
    {
        public class ReorderableListHandler : UnityEvent<ReorderableListEventStruct>
        {
        }

        public bool IsDraggable = true;
        public ReorderableListHandler OnElementDropped = new ReorderableListHandler();
    }
}

namespace UnityEngine.UI.Extensions.ReorderableList
{
    public struct ReorderableListEventStruct
    {
        public GameObject DroppedObject;
    }
}

namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MonoBehaviour
    {
        public Vector2[] Points;
    }

    // A tile of a reorderable list: a drag moves it to the sibling slot nearest the pointer; the list's
    // OnElementDropped is raised on the frame after the drop.
    public class ReorderableListElement : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        bool dragging;
        int dropFrame;

        global::UnityEngine.UI.ReorderableList List { get { return GetComponentInParent<global::UnityEngine.UI.ReorderableList>(); } }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (List != null && List.IsDraggable)
            {
                dragging = true;
                Place(eventData.position);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (dragging)
                Place(eventData.position);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (dragging)
            {
                Place(eventData.position);
                MaybeCancelDrag();
            }
        }

        public void MaybeCancelDrag()
        {
            if (dragging)
            {
                dragging = false;
                dropFrame = Time.frameCount + 1;
            }
        }

        void LateUpdate()
        {
            if (dropFrame > 0 && Time.frameCount >= dropFrame)
            {
                dropFrame = 0;
                List?.OnElementDropped.Invoke(new ReorderableListEventStruct { DroppedObject = gameObject });
            }
        }

        void Place(Vector2 pointer)
        {
            Transform parent = transform.parent;
            int nearest = transform.GetSiblingIndex();
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform slot = parent.GetChild(i);
                if (slot.gameObject.activeSelf && Math.Abs(slot.position.y - pointer.y) < Math.Abs(parent.GetChild(nearest).position.y - pointer.y))
                    nearest = i;
            }
            transform.SetSiblingIndex(nearest);
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)parent);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped here, while Unity's stores it on the event data.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    // Calls a handler interface on the target's components.
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T>(T handler, BaseEventData eventData);

        public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, d) => h.OnPointerUp((PointerEventData)d);
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData)d);
        public static readonly EventFunction<IBeginDragHandler> beginDragHandler = (h, d) => h.OnBeginDrag((PointerEventData)d);
        public static readonly EventFunction<IDragHandler> dragHandler = (h, d) => h.OnDrag((PointerEventData)d);
        public static readonly EventFunction<IEndDragHandler> endDragHandler = (h, d) => h.OnEndDrag((PointerEventData)d);

        /// <summary>
        /// Unity skips handlers that are not active and enabled and logs their exceptions with
        /// LogException, while this stub calls each matching component and logs with LogError.
        /// </summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null)
                return false;
            List<T> handlers = target.components.OfType<T>().ToList();
            foreach (T handler in handlers)
            {
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
            return handlers.Count > 0;
        }
    }
}

namespace TMPro
{
    using UnityEngine;

    public enum FontStyles { Normal = 0, Bold = 1 }

    public class TMP_Text : MonoBehaviour
    {
        public string text;
        public Color color = Color.white;
        public FontStyles fontStyle;

        public float alpha
        {
            get { return color.a; }
            set { color.a = value; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text;
    }
}

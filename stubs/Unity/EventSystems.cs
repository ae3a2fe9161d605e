// Stands in for Unity: UnityEngine.EventSystems (the event system's selection, event data, handler interfaces).
// There is no input module: the host fills PointerEventData and calls the handler interfaces itself.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems;

public abstract class UIBehaviour : MonoBehaviour
{
}

public class EventSystem : UIBehaviour
{
    static readonly List<EventSystem> s_enabled = new List<EventSystem>();
    GameObject selected;
    bool selecting;

    // The most recently enabled event system that is still enabled.
    public static EventSystem current => s_enabled.Count > 0 ? s_enabled[s_enabled.Count - 1] : null;

    public GameObject currentSelectedGameObject => selected;

    void OnEnable()
    {
        s_enabled.Remove(this);
        s_enabled.Add(this);
    }

    void OnDisable() => s_enabled.Remove(this);

    public void SetSelectedGameObject(GameObject selected)
    {
        // A selection made from inside a select/deselect handler is refused, as Unity does.
        if (selecting)
        {
            Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
            return;
        }
        if (selected == this.selected)
        {
            return;
        }
        selecting = true;
        try
        {
            BaseEventData data = new BaseEventData(this);
            Send<IDeselectHandler>(this.selected, handler => handler.OnDeselect(data));
            this.selected = selected;
            Send<ISelectHandler>(selected, handler => handler.OnSelect(data));
        }
        finally
        {
            selecting = false;
        }
    }

    // Events go to the object's own components that are active and enabled.
    static void Send<T>(GameObject target, Action<T> action) where T : class
    {
        if (!target)
        {
            return;
        }
        foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
        {
            if (behaviour is T handler && behaviour.isActiveAndEnabled)
            {
                action(handler);
            }
        }
    }
}

public class BaseEventData
{
    public BaseEventData(EventSystem eventSystem)
    {
    }
}

public class PointerEventData : BaseEventData
{
    public enum InputButton { Left }

    public Vector2 position;
    public Vector2 delta;
    public InputButton button;
    public bool dragging;

    public PointerEventData(EventSystem eventSystem) : base(eventSystem)
    {
    }
}

public interface IEventSystemHandler { }
public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

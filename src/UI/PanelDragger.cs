using UnityEngine.EventSystems;

namespace BetterBuildMenu.UI;

/// <summary>
/// Lets a panel be dragged by its handle, raising OnPanelDragEnd when a drag ends so
/// the caller can record where it was left.
/// </summary>
internal sealed class PanelDragger : UnityEngine.MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
    public readonly UnityEngine.Events.UnityEvent<UnityEngine.Vector2> OnPanelDragEnd = new();

    /// <summary>
    /// Pointer position from the previous event, so each drag event applies only its own delta.
    /// </summary>
    private UnityEngine.Vector2 lastMousePosition;
    private UnityEngine.RectTransform target;

    private void Awake() {
        target = GetComponent<UnityEngine.RectTransform>();
    }

    public void OnBeginDrag(PointerEventData eventData) {
        lastMousePosition = eventData.position;
    }

    public void OnDrag(PointerEventData eventData) {
        UnityEngine.Vector2 delta = eventData.position - lastMousePosition;
        target.position += new UnityEngine.Vector3(delta.x, delta.y, 0);
        lastMousePosition = eventData.position;
    }

    public void OnEndDrag(PointerEventData eventData) {
        // The listener receives the anchored position, not the world position that was moved.
        OnPanelDragEnd.Invoke(target.anchoredPosition);
    }
}

using UnityEngine.EventSystems;

namespace BetterBuildMenu.UI;

/// <summary>
/// A corner handle that resizes its target panel when dragged, raising OnPanelResizeEnd once
/// the drag ends so the caller can remember the new size.
///
/// The handle fades in while the pointer is over it and stays visible through a drag; once the
/// drag ends it fades out again unless the pointer is still over it.
/// </summary>
internal sealed class PanelResizer : UnityEngine.MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler {
    public readonly UnityEngine.Events.UnityEvent<UnityEngine.Vector2> OnPanelResizeEnd = new();

    private const float FadeTime = 0.25f; // seconds for the hover fade in and out

    private UnityEngine.CanvasGroup canvasGroup;
    private UnityEngine.Coroutine fade;
    /// <summary>
    /// Pointer exit during a drag only records 0 here; OnEndDrag applies it.
    /// </summary>
    private float targetAlpha; // the alpha to settle at once a drag has ended
    private UnityEngine.Vector2 lastMousePosition;
    private UnityEngine.RectTransform target;

    /// <summary>
    /// Sets the panel this handle resizes - must be called before any interaction.
    /// </summary>
    public void SetTarget(UnityEngine.RectTransform rectTransform) {
        target = rectTransform;
    }

    private void Awake() {
        canvasGroup = GetComponent<UnityEngine.CanvasGroup>();
    }

    private void OnDisable() {
        // A fade left mid-flight cannot resume once its host is inactive.
        fade = null;
        // The handle starts hidden the next time it is enabled.
        canvasGroup.alpha = 0;
    }

    /// <summary>
    /// Fades the handle's visibility over <see cref="FadeTime"/> seconds, replacing
    /// any fade already in progress.
    /// </summary>
    private void FadeTo(float alpha) {
        if (fade != null) {
            StopCoroutine(fade);
            fade = null;
        }

        // A coroutine cannot start on an inactive object, so the alpha is left as it is.
        if (canvasGroup.alpha != alpha && isActiveAndEnabled) {
            fade = StartCoroutine(Fade(canvasGroup.alpha, alpha));
        }
    }

    private System.Collections.IEnumerator Fade(float from, float to) {
        // Unscaled time keeps the fade running while the time scale is 0.
        for (float elapsed = 0; elapsed < FadeTime; elapsed += UnityEngine.Time.unscaledDeltaTime) {
            float t = elapsed / FadeTime;
            // Smoothstep easing: t = 0.25 gives 0.156, and t = 0.5 gives 0.5.
            float smooth = t * t * (3 - 2 * t);
            canvasGroup.alpha = UnityEngine.Mathf.Lerp(from, to, smooth);
            yield return null;
        }
        // The loop can end short of the target, so the final value is set exactly.
        canvasGroup.alpha = to;
        fade = null;
    }

    public void OnPointerEnter(PointerEventData eventData) {
        targetAlpha = 1;
        FadeTo(targetAlpha);
    }

    public void OnPointerExit(PointerEventData eventData) {
        targetAlpha = 0;
        if (!eventData.dragging) {
            FadeTo(targetAlpha);
        }
    }

    public void OnBeginDrag(PointerEventData eventData) {
        // Forces the handle visible without touching targetAlpha, which keeps the hover state.
        FadeTo(1);
        lastMousePosition = eventData.position;
    }

    public void OnDrag(PointerEventData eventData) {
        UnityEngine.Vector2 delta = lastMousePosition - eventData.position;
        // Screen y grows upward, so dragging right widens and dragging down heightens. A move of
        // (+10, -6) grows the size by (10, 6).
        target.sizeDelta += new UnityEngine.Vector2(-delta.x, delta.y);
        lastMousePosition = eventData.position;
    }

    public void OnEndDrag(PointerEventData eventData) {
        FadeTo(targetAlpha);
        OnPanelResizeEnd.Invoke(target.sizeDelta);
    }
}

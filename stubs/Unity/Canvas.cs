// Stands in for Unity: Canvas, CanvasGroup, RenderMode and RectTransformUtility. Nothing is drawn; a root
// canvas covers the screen, so world units are screen pixels.
namespace UnityEngine;

public enum RenderMode
{
    ScreenSpaceOverlay,
}

public sealed class Canvas : Behaviour
{
    public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
    public Camera worldCamera;
    public float scaleFactor = 1f;

    // The outermost canvas up the parents, this one if there is none.
    public Canvas rootCanvas
    {
        get
        {
            Canvas root = this;
            for (Transform t = transform.parent; t != null; t = t.parent)
            {
                Canvas canvas = t.GetComponent<Canvas>();
                if (canvas != null)
                {
                    root = canvas;
                }
            }
            return root;
        }
    }

    // Layout is never deferred here, so there is nothing to bring up to date.
    public static void ForceUpdateCanvases()
    {
    }
}

public sealed class CanvasGroup : Behaviour
{
    public float alpha = 1f;
    public bool blocksRaycasts = true;
    public bool interactable = true;
}

public static class RectTransformUtility
{
    // With world units in screen pixels, the camera plays no part.
    public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
    {
        localPoint = rect.InverseTransformPoint(screenPoint);
        return true;
    }
}

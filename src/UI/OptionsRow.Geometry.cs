namespace BetterBuildMenu.UI;

internal sealed partial class OptionsRow {
    /// <summary>
    /// The y of a rect's bottom edge (bottom) or top edge in the window's local space, read from its
    /// world corners, so any nesting, offset or scale between the rect and the window is counted.
    /// </summary>
    private float GetLocalY(UnityEngine.RectTransform rect, bool bottom) {
        UnityEngine.Vector3[] corners = new UnityEngine.Vector3[4];
        rect.GetWorldCorners(corners);
        // Corner 0 is the bottom-left and corner 1 the top-left.
        return window.InverseTransformPoint(corners[bottom ? 0 : 1]).y;
    }
}

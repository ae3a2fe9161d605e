/*
 * Lets a UI element be dragged to move another RectTransform, Target. Each left-button drag step
 * shifts Target by the pointer delta in canvas units, clamped to its parent. When the drag ends,
 * OnMoved receives the final anchored position.
 */
using System;
using BepInEx.Configuration;
using BetterBuildMenu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace CyvaNix.ModSettings;

internal sealed class DragMove : MonoBehaviour, IBeginDragHandler, IEventSystemHandler, IDragHandler, IEndDragHandler
{
	public RectTransform Target;

	private Canvas m_canvas;

	public Action<Vector2> OnMoved;

	public void OnBeginDrag(PointerEventData eventData)
	{
		m_canvas = GetComponentInParent<Canvas>()?.rootCanvas;
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (!(Target == null) && eventData.button == PointerEventData.InputButton.Left)
		{
			// Pointer deltas are in screen pixels, so dividing by the root canvas scale makes
			// Target follow the cursor at any UI scale.
			float num = ((m_canvas != null) ? m_canvas.scaleFactor : 1f);
			Target.anchoredPosition = Clamp(Target.anchoredPosition + eventData.delta / num);
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (Target != null)
		{
			OnMoved?.Invoke(Target.anchoredPosition);
		}
	}

	/// <summary>
	/// Treating position 0 as the parent's centre, keeps 80 units of Target inside the parent
	/// sideways and at the bottom, and keeps its top edge below the parent's top. For a 1920×1080
	/// parent and a 1085×750 Target, y runs from -835 to 165.
	/// </summary>
	public Vector2 Clamp(Vector2 position)
	{
		if (!(Target.parent is RectTransform rectTransform))
		{
			return position;
		}
		Vector2 vector = rectTransform.rect.size / 2f;
		Vector2 size = Target.rect.size;
		position.x = Mathf.Clamp(position.x, (0f - vector.x) - size.x / 2f + 80f, vector.x + size.x / 2f - 80f);
		position.y = Mathf.Clamp(position.y, (0f - vector.y) + size.y / 2f - size.y + 80f, vector.y - size.y / 2f);
		return position;
	}
}

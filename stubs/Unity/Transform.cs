// Stands in for Unity: Transform (hierarchy, local and world pose) and RectTransform (UI rects; world
// units are screen pixels).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    internal Transform m_parent;
    internal List<Transform> children = new List<Transform>();
    private protected Vector3 m_localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;

    internal override void ResetCopy()
    {
        m_parent = null;
        children = new List<Transform>();
    }

    public virtual Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }

    public Transform parent { get => m_parent; set => SetParent(value); }

    public void SetParent(Transform parent, bool worldPositionStays = true)
    {
        bool before = gameObject.activeInHierarchy;
        Reparent(parent, worldPositionStays);
        gameObject.ActiveChanged(before);
    }

    // Moves this into parent's children (last), keeping the world pose if asked; sends no messages.
    internal void Reparent(Transform parent, bool worldPositionStays)
    {
        Vector3 worldPosition = position;
        Quaternion worldRotation = rotation;
        Vector3 worldScale = lossyScale;
        m_parent?.children.Remove(this);
        m_parent = parent;
        parent?.children.Add(this);
        if (worldPositionStays)
        {
            position = worldPosition;
            rotation = worldRotation;
            Vector3 parentScale = parent is null ? Vector3.one : parent.lossyScale;
            localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
        }
    }

    public int childCount => children.Count;

    public Transform GetChild(int index) => children[index];

    /// <summary>
    /// A copy of the child list is enumerated, so children moved or destroyed during a foreach are
    /// still all visited. Unity's enumerator reads the live list by index, so there such changes
    /// can skip children.
    /// </summary>
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

    // A path of child names separated by '/'; inactive children are found too.
    public Transform Find(string path)
    {
        Transform found = this;
        foreach (string part in path.Split('/'))
        {
            found = found.children.Find(child => child.name == part);
            if (found is null)
            {
                return null;
            }
        }
        return found;
    }

    public bool IsChildOf(Transform parent)
    {
        for (Transform t = this; t is not null; t = t.m_parent)
        {
            if (ReferenceEquals(t, parent))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A root gives 0 here; in Unity a root's index is its place among the scene's root objects.
    /// </summary>
    public int GetSiblingIndex() => m_parent is null ? 0 : m_parent.children.IndexOf(this);

    /// <summary>
    /// A root is left where it is here, whereas Unity reorders the scene's root objects.
    /// </summary>
    public void SetSiblingIndex(int index)
    {
        if (m_parent is not null)
        {
            m_parent.children.Remove(this);
            m_parent.children.Insert(Math.Clamp(index, 0, m_parent.children.Count), this);
        }
    }

    public void SetAsFirstSibling() => SetSiblingIndex(0);

    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

    public Matrix4x4 localToWorldMatrix
    {
        get
        {
            Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
            return m_parent is null ? local : m_parent.localToWorldMatrix * local;
        }
    }

    public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

    public Vector3 position
    {
        get => m_parent is null ? localPosition : m_parent.localToWorldMatrix.MultiplyPoint3x4(localPosition);
        set => localPosition = m_parent is null ? value : m_parent.worldToLocalMatrix.MultiplyPoint3x4(value);
    }

    public Quaternion rotation
    {
        get => m_parent is null ? localRotation : m_parent.rotation * localRotation;
        set => localRotation = m_parent is null ? value : Quaternion.Inverse(m_parent.rotation) * value;
    }

    public Vector3 lossyScale => localToWorldMatrix.lossyScale;

    public Vector3 forward => rotation * Vector3.forward;

    public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);

    public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);
}

// The local position is worked out on demand from the parent's rect, the anchors and anchoredPosition,
// so resizing a parent moves its children.
public sealed class RectTransform : Transform
{
    public enum Axis { Horizontal, Vertical }

    public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
    public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
    public Vector2 pivot = new Vector2(0.5f, 0.5f);
    public Vector2 sizeDelta = new Vector2(100f, 100f);
    public Vector2 anchoredPosition;

    // A canvas not under another rect covers the screen.
    bool IsScreen => m_parent is not RectTransform && gameObject.GetComponent<Canvas>() != null;

    // Without a parent rect, the anchors sit at the parent's origin.
    Rect ParentRect => m_parent is RectTransform parentRect ? parentRect.rect : new Rect(0f, 0f, 0f, 0f);

    public Rect rect
    {
        get
        {
            Vector2 size;
            if (IsScreen)
            {
                size = new Vector2(Screen.width, Screen.height);
            }
            else
            {
                Rect parentRect = ParentRect;
                size = new Vector2(
                    parentRect.width * (anchorMax.x - anchorMin.x) + sizeDelta.x,
                    parentRect.height * (anchorMax.y - anchorMin.y) + sizeDelta.y);
            }
            return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
        }
    }

    // The pivot sits at anchoredPosition from the anchors' reference point (lerped by the pivot).
    public override Vector3 localPosition
    {
        get
        {
            if (IsScreen)
            {
                return new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            }
            Rect parentRect = ParentRect;
            return new Vector3(
                parentRect.x + parentRect.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x) + anchoredPosition.x,
                parentRect.y + parentRect.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y) + anchoredPosition.y,
                m_localPosition.z);
        }
        set
        {
            Vector3 current = localPosition;
            anchoredPosition += new Vector2(value.x - current.x, value.y - current.y);
            m_localPosition.z = value.z;
        }
    }

    public Vector2 offsetMin
    {
        get => new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
        set
        {
            Vector2 change = value - offsetMin;
            sizeDelta -= change;
            anchoredPosition += new Vector2(change.x * (1f - pivot.x), change.y * (1f - pivot.y));
        }
    }

    public Vector2 offsetMax
    {
        get => new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y));
        set
        {
            Vector2 change = value - offsetMax;
            sizeDelta += change;
            anchoredPosition += new Vector2(change.x * pivot.x, change.y * pivot.y);
        }
    }

    public void SetSizeWithCurrentAnchors(Axis axis, float size)
    {
        Rect parentRect = ParentRect;
        if (axis == Axis.Horizontal)
        {
            sizeDelta.x = size - parentRect.width * (anchorMax.x - anchorMin.x);
        }
        else
        {
            sizeDelta.y = size - parentRect.height * (anchorMax.y - anchorMin.y);
        }
    }

    // Bottom-left, top-left, top-right, bottom-right, in world space.
    public void GetWorldCorners(Vector3[] fourCornersArray)
    {
        Rect r = rect;
        Matrix4x4 matrix = localToWorldMatrix;
        fourCornersArray[0] = matrix.MultiplyPoint3x4(new Vector3(r.xMin, r.yMin, 0f));
        fourCornersArray[1] = matrix.MultiplyPoint3x4(new Vector3(r.xMin, r.yMax, 0f));
        fourCornersArray[2] = matrix.MultiplyPoint3x4(new Vector3(r.xMax, r.yMax, 0f));
        fourCornersArray[3] = matrix.MultiplyPoint3x4(new Vector3(r.xMax, r.yMin, 0f));
    }
}

// Stands in for Unity: UnityEngine.UI (graphics, selectables, scroll rect, layout and effect components).
// Nothing is drawn and nothing is laid out: layout groups, fitters, layout elements and outlines are plain data.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

public abstract class Graphic : UIBehaviour
{
    public Color color = Color.white;
    public bool raycastTarget = true;

    public RectTransform rectTransform => transform as RectTransform;
}

public class Image : Graphic
{
    public enum Type { Simple, Sliced }

    public Sprite sprite;
    public Type type;
    public bool preserveAspect;
}

public class RawImage : Graphic
{
    public Texture texture;
}

public struct Navigation
{
    public enum Mode { None, Automatic, Explicit }

    public Mode mode;
    public Selectable selectOnUp;
    public Selectable selectOnDown;
    public Selectable selectOnLeft;
    public Selectable selectOnRight;
}

// The colours are only copied from one selectable to another by the plugin, so they carry no values.
public struct ColorBlock
{
}

public class Selectable : UIBehaviour
{
    public enum Transition { ColorTint }

    public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };
    public Transition transition = Transition.ColorTint;
    public ColorBlock colors;
    public Graphic targetGraphic;
    public bool interactable = true;

    public void Select()
    {
        EventSystem eventSystem = EventSystem.current;
        if (eventSystem)
        {
            eventSystem.SetSelectedGameObject(gameObject);
        }
    }

    // A left click counts only on an active, enabled, interactable control.
    protected bool Clickable(PointerEventData eventData) =>
        eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && interactable;
}

public class Button : Selectable, IPointerClickHandler
{
    public UnityEvent onClick = new UnityEvent();

    public void OnPointerClick(PointerEventData eventData)
    {
        if (Clickable(eventData))
        {
            onClick.Invoke();
        }
    }
}

public class Toggle : Selectable, IPointerClickHandler
{
    public enum ToggleTransition { Fade }

    public ToggleTransition toggleTransition = ToggleTransition.Fade;
    public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
    Graphic m_Graphic;
    bool m_IsOn;

    // The graphic (the tick) is enabled exactly while the toggle is on.
    public Graphic graphic
    {
        get => m_Graphic;
        set
        {
            m_Graphic = value;
            ShowGraphic();
        }
    }

    public bool isOn
    {
        get => m_IsOn;
        set => Set(value, true);
    }

    public void SetIsOnWithoutNotify(bool value) => Set(value, false);

    public void OnPointerClick(PointerEventData eventData)
    {
        if (Clickable(eventData))
        {
            isOn = !isOn;
        }
    }

    void Set(bool value, bool notify)
    {
        if (m_IsOn == value)
        {
            return;
        }
        m_IsOn = value;
        ShowGraphic();
        if (notify)
        {
            onValueChanged.Invoke(value);
        }
    }

    void ShowGraphic()
    {
        if (m_Graphic)
        {
            // Unity keeps the graphic enabled and fades its alpha to 1 or 0 instead; this stub
            // switches it on and off.
            m_Graphic.enabled = m_IsOn;
        }
    }
}

public class ScrollRect : UIBehaviour
{
    public RectTransform viewport;
    public RectTransform content;
    public UnityEvent<Vector2> onValueChanged = new UnityEvent<Vector2>();
    Vector2 lastPosition;
    float lastHeight;

    // 1 is the top, 0 the bottom; content.anchoredPosition.y grows as it scrolls down.
    public float verticalNormalizedPosition
    {
        get
        {
            float range = ScrollRange();
            return range > 0f ? 1f - content.anchoredPosition.y / range : 1f;
        }
        set
        {
            Vector2 position = content.anchoredPosition;
            position.y = (1f - value) * ScrollRange();
            content.anchoredPosition = position;
            Changed();
        }
    }

    float ScrollRange()
    {
        RectTransform view = viewport ? viewport : (RectTransform)transform;
        return Mathf.Max(0f, content.rect.height - view.rect.height);
    }

    // As Unity does once a frame: content moved or resized by anyone raises onValueChanged.
    void Update()
    {
        if (content && (content.anchoredPosition != lastPosition || content.rect.height != lastHeight))
        {
            Changed();
        }
    }

    void Changed()
    {
        lastPosition = content.anchoredPosition;
        lastHeight = content.rect.height;
        // x is always 0 here, where Unity also passes the horizontal normalized position.
        onValueChanged.Invoke(new Vector2(0f, verticalNormalizedPosition));
    }
}

public abstract class LayoutGroup : UIBehaviour
{
    public RectOffset padding = new RectOffset();
    public TextAnchor childAlignment;
}

public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
{
    public float spacing;
    public bool childForceExpandWidth = true;
    public bool childForceExpandHeight = true;
    public bool childControlWidth = true;
    public bool childControlHeight = true;
}

public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
{
}

public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
{
}

public class GridLayoutGroup : LayoutGroup
{
    public Vector2 cellSize = new Vector2(100f, 100f);
    public Vector2 spacing;
}

public class ContentSizeFitter : UIBehaviour
{
}

public class LayoutElement : UIBehaviour
{
    public bool ignoreLayout;
    public float minWidth = -1f;
    public float minHeight = -1f;
    public float preferredWidth = -1f;
    public float preferredHeight = -1f;
    public float flexibleWidth = -1f;
}

public class Outline : UIBehaviour
{
    public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
    public Vector2 effectDistance = new Vector2(1f, -1f);
}

// Stands in for TextMeshPro: text components, font assets and the input field. Nothing is drawn;
// preferred sizes are estimated from the text's length and font size.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro;

public enum TextAlignmentOptions { TopLeft, Top, Left, Center }

public enum TextWrappingModes { NoWrap, Normal }

public enum TextOverflowModes { Overflow, Ellipsis }

public class TMP_FontAsset : UnityEngine.Object
{
}

public abstract class TMP_Text : Graphic
{
    public string text = "";
    public TMP_FontAsset font;
    public Material fontSharedMaterial;
    public float fontSize = 36f;
    public float fontSizeMin = 18f;
    public float fontSizeMax = 72f;
    public bool enableAutoSizing;
    public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
    public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
    public TextOverflowModes overflowMode = TextOverflowModes.Overflow;
    public bool richText = true;
    public float lineSpacing;

    // Unwrapped size: each visible character is half the font size wide, each line 1.2 font sizes high.
    public Vector2 GetPreferredValues(string text)
    {
        string visible = richText ? Regex.Replace(text, "<[^>]*>", "") : text;
        int longest = 0;
        string[] lines = visible.Split('\n');
        foreach (string line in lines)
        {
            longest = Math.Max(longest, line.Length);
        }
        return new Vector2(longest * fontSize * 0.5f, lines.Length * fontSize * 1.2f);
    }
}

public class TextMeshProUGUI : TMP_Text
{
}

public class TMP_InputField : Selectable, ISelectHandler, IDeselectHandler
{
    public TMP_Text textComponent;
    public RectTransform textViewport;
    public UnityEvent<string> onValueChanged = new UnityEvent<string>();
    public UnityEvent<string> onEndEdit = new UnityEvent<string>();
    string m_Text = "";
    bool m_Focused;

    public string text
    {
        get => m_Text;
        set
        {
            if (value != m_Text)
            {
                m_Text = value ?? "";
                if (textComponent)
                {
                    textComponent.text = m_Text;
                }
                onValueChanged.Invoke(m_Text);
            }
        }
    }

    // Editing starts when the field is selected and ends, raising onEndEdit, when it is deselected.
    public void OnSelect(BaseEventData eventData) => m_Focused = interactable;

    public void OnDeselect(BaseEventData eventData)
    {
        if (m_Focused)
        {
            m_Focused = false;
            onEndEdit.Invoke(m_Text);
        }
    }
}

// Stands in for the game: its HUD, main menu, minimap, popup, localization, game flags and controller
// navigation helper, each with the few parts the plugin reaches for.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the bare scene objects the plugin looks up. Each behaviour publishes itself as its static
/// instance in Awake, and clears that field in OnDestroy only while it still points at itself, so
/// destroying an older copy does not wipe a newer one. The UI parts are RectTransforms made by
/// GameUi.CreateRect, with Image, Toggle or text components added to them. Localization is a lazily
/// created singleton whose Localize replaces each $token through a regex lookup and leaves unknown
/// tokens as written.
/// </summary>
public class Hud : MonoBehaviour
{
    public static Hud instance;
    public GameObject m_buildHud;

    void Awake()
    {
        instance = this;
        m_buildHud = GameUi.CreateRect("BuildHud", transform, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero).gameObject;
        // The game's panel that names the selected piece, at the lower right.
        GameUi.CreateRect("SelectedInfo", m_buildHud.transform, Vector2.right, Vector2.right, Vector2.right, new Vector2(-20f, 20f), new Vector2(400f, 200f))
            .gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.6f);
    }

    void OnDestroy()
    {
        if (ReferenceEquals(instance, this))
        {
            instance = null;
        }
    }
}

public class Menu : MonoBehaviour
{
    public static Menu instance;
    public GameObject m_settingsPrefab;
    public Transform m_menuDialog;

    void Awake()
    {
        instance = this;
        Vector2 center = new Vector2(0.5f, 0.5f);
        m_menuDialog = GameUi.CreateRect("MenuDialog", transform, center, center, center, Vector2.zero, new Vector2(300f, 400f));

        // The settings prefab is not in the scene; it holds a tick box: a frame image with the tick inside it.
        m_settingsPrefab = new GameObject("Settings", typeof(RectTransform));
        m_settingsPrefab.SetActive(false);
        RectTransform toggleRect = GameUi.CreateRect("Toggle", m_settingsPrefab.transform, center, center, center, Vector2.zero, new Vector2(200f, 40f));
        Image frame = GameUi.CreateRect("Background", toggleRect, new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), Vector2.zero, new Vector2(40f, 40f)).gameObject.AddComponent<Image>();
        frame.sprite = GameUi.CreateSprite("checkbox");
        Image tick = GameUi.CreateRect("Checkmark", frame.transform, center, center, center, Vector2.zero, new Vector2(30f, 30f)).gameObject.AddComponent<Image>();
        tick.sprite = GameUi.CreateSprite("checkbox_marker");
        Toggle toggle = toggleRect.gameObject.AddComponent<Toggle>();
        toggle.targetGraphic = frame;
        toggle.graphic = tick;
    }

    void OnDestroy()
    {
        if (ReferenceEquals(instance, this))
        {
            instance = null;
        }
        Destroy(m_settingsPrefab);
    }
}

public class Minimap : MonoBehaviour
{
    public static Minimap instance;
    public Toggle m_publicPosition;

    void Awake()
    {
        instance = this;
        m_publicPosition = GameUi.CreateRect("PublicPosition", transform, Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero, new Vector2(40f, 40f)).gameObject.AddComponent<Toggle>();
    }

    void OnDestroy()
    {
        if (ReferenceEquals(instance, this))
        {
            instance = null;
        }
    }
}

public class UnifiedPopup : MonoBehaviour
{
    public static UnifiedPopup instance;
    public TextMeshProUGUI bodyText;

    void Awake()
    {
        instance = this;
        bodyText = GameUi.CreateRect("BodyText", transform, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero).gameObject.AddComponent<TextMeshProUGUI>();
        bodyText.fontSize = 20f;
    }

    void OnDestroy()
    {
        if (ReferenceEquals(instance, this))
        {
            instance = null;
        }
    }
}

// Words by language, filled by the host; a $token not known in the current language falls back to English.
public class Localization
{
    static Localization s_instance;
    static readonly Regex s_token = new Regex(@"\$([A-Za-z0-9_]+)");

    readonly Dictionary<string, Dictionary<string, string>> m_words = new Dictionary<string, Dictionary<string, string>>();
    string m_language = "English";

    public static Localization instance => s_instance ??= new Localization();

    public static event Action OnLanguageChange;

    // The token is given without its '$'.
    public void AddWord(string language, string token, string text)
    {
        if (!m_words.TryGetValue(language, out Dictionary<string, string> words))
        {
            m_words[language] = words = new Dictionary<string, string>();
        }
        words[token] = text;
    }

    public void SetLanguage(string language)
    {
        m_language = language;
        OnLanguageChange?.Invoke();
    }

    public string Localize(string text) => s_token.Replace(text, match =>
        Find(m_language, match.Groups[1].Value) ?? Find("English", match.Groups[1].Value) ?? match.Value);

    string Find(string language, string token) =>
        m_words.TryGetValue(language, out Dictionary<string, string> words) && words.TryGetValue(token, out string text) ? text : null;
}

public static class Game
{
    public static bool isModded;
}

public static class GridNavigationUtility
{
    // Up/down link the container's active selectables in order; the ends and the sides lead out through edge.
    public static void ConfigureExplicitNavigation(RectTransform container, Navigation edge)
    {
        List<Selectable> items = new List<Selectable>();
        foreach (Transform child in container)
        {
            if (child.gameObject.activeSelf && child.TryGetComponent(out Selectable selectable))
            {
                items.Add(selectable);
            }
        }
        for (int i = 0; i < items.Count; i++)
        {
            items[i].navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = i > 0 ? items[i - 1] : edge.selectOnUp,
                selectOnDown = i < items.Count - 1 ? items[i + 1] : edge.selectOnDown,
                selectOnLeft = edge.selectOnLeft,
                selectOnRight = edge.selectOnRight,
            };
        }
    }
}

// The game's small helpers for building its UI in code.
static class GameUi
{
    public static RectTransform CreateRect(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 position, Vector2 size)
    {
        RectTransform rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rect.SetParent(parent, false);
        rect.anchorMin = anchorMin;
        rect.anchorMax = anchorMax;
        rect.pivot = pivot;
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        return rect;
    }

    public static Sprite CreateSprite(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(32, 32), new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }
}

namespace BetterBuildMenu.UI;

/// <summary>
/// A row of quick setting toggles and a grid size control placed beneath the tab strip of the
/// menu window. The content below the tabs is moved down to make room for it.
/// </summary>
internal sealed partial class OptionsRow {
    private const float RowHeight = 30;
    private const float Gap = 4;
    private const float RowDrop = 4; // how far the row hangs below the strip

    // Side of the square grid size buttons.
    private const float ButtonSize = 26;

    // Side of each toggle's box.
    private const float BoxSize = 26;

    // A warm light colour for the row's labels.
    private static readonly UnityEngine.Color s_textColor = new(0.93f, 0.90f, 0.84f);

    // The tick colour of the fallback box, used when no vanilla toggle is found.
    private static readonly UnityEngine.Color s_tickColor = new(1f, 0.62f, 0.22f);

    private readonly UnityEngine.RectTransform window;
    private readonly UnityEngine.RectTransform tabs;
    private readonly UnityEngine.RectTransform[] content;
    private readonly UnityEngine.RectTransform row;
    private readonly TMPro.TMP_Text fontTemplate;
    /// <summary>
    /// Kept so Refresh can resync each toggle with its entry.
    /// </summary>
    private readonly System.Collections.Generic.List<(UnityEngine.UI.Toggle toggle, BepInEx.Configuration.ConfigEntry<bool> entry)> toggles
        = new System.Collections.Generic.List<(UnityEngine.UI.Toggle, BepInEx.Configuration.ConfigEntry<bool>)>();
    private TMPro.TextMeshProUGUI gridSizeText;
    private bool placed;

    public bool IsPlaced => placed;

    // The game's own tick box, found once and cached.
    private static UnityEngine.UI.Toggle s_vanillaToggle;

    /// <summary>
    /// content lists the rects that are moved below the row; each is moved through its outermost
    /// ancestor inside the window that does not hold the tabs.
    /// </summary>
    public OptionsRow(
            UnityEngine.RectTransform window,
            UnityEngine.RectTransform tabs,
            System.Collections.Generic.IEnumerable<UnityEngine.RectTransform> content,
            TMPro.TMP_Text fontTemplate) {
        this.window = window;
        this.tabs = tabs;
        this.fontTemplate = fontTemplate;

        // Only the outermost ancestor of each target needs to move - its children move with it.
        System.Collections.Generic.List<UnityEngine.RectTransform> shifted = new System.Collections.Generic.List<UnityEngine.RectTransform>();
        foreach (UnityEngine.RectTransform target in content) {
            UnityEngine.RectTransform outermost = GetOutermostBelowTabs(target);
            // Skips targets that resolve to null, and shifts a shared ancestor only once.
            if (outermost && !shifted.Contains(outermost)) {
                shifted.Add(outermost);
            }
        }
        this.content = shifted.ToArray();

        row = CreateRect("BetterBuildMenu Options", window);
        // Keeps any layout group on the window from placing the row; Place positions it instead.
        row.gameObject.AddComponent<UnityEngine.UI.LayoutElement>().ignoreLayout = true;
        UnityEngine.UI.HorizontalLayoutGroup layout = row.gameObject.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();
        layout.padding = new UnityEngine.RectOffset(12, 12, 0, 0);
        layout.spacing = 18;
        layout.childAlignment = UnityEngine.TextAnchor.MiddleLeft;
        // Children get their preferred sizes and are never stretched.
        layout.childControlWidth = true;
        layout.childControlHeight = true;
        layout.childForceExpandWidth = false;
        layout.childForceExpandHeight = false;

        AddToggle("Captions", MainConfig.showCaptions);
        AddToggle("3D in grid", MainConfig.gridModels);
        AddToggle("Tooltip", MainConfig.tooltipAtCursor);
        AddToggle("3D in tooltip", MainConfig.tooltipModel);

        // Pushes the grid size control to the right edge of the row.
        CreateRect("Spacer", row).gameObject.AddComponent<UnityEngine.UI.LayoutElement>().flexibleWidth = 1;

        AddGridSize();
        // Must follow AddGridSize, since Refresh writes gridSizeText.
        Refresh();
    }

    /// <summary>
    /// The ancestor of target directly inside the window, or the one just inside whatever holds the
    /// tabs - null where target is missing, outside the window, the window itself or holds the tabs.
    /// </summary>
    private UnityEngine.RectTransform GetOutermostBelowTabs(UnityEngine.RectTransform target) {
        // Moving an ancestor of the tabs would drag the tabs down with it.
        if (!target || !target.IsChildOf(window) || target == window || tabs.IsChildOf(target)) {
            return null;
        }
        UnityEngine.Transform child = target;
        // Always ends, because target lies inside the window. It stops below the window, or below
        // whichever ancestor also holds the tabs.
        while (child.parent != window && !tabs.IsChildOf(child.parent)) {
            child = child.parent;
        }
        return (UnityEngine.RectTransform) child;
    }

    /// <summary>
    /// Finds the game's own tick box once - first in the settings prefab, otherwise the minimap's
    /// public position toggle - so its art can be borrowed.
    /// </summary>
    private static UnityEngine.UI.Toggle GetVanillaToggle() {
        if (s_vanillaToggle) {
            return s_vanillaToggle;
        }
        UnityEngine.GameObject prefab = Menu.instance ? Menu.instance.m_settingsPrefab : null;
        if (prefab) {
            // true includes inactive children of the prefab.
            foreach (UnityEngine.UI.Toggle toggle in prefab.GetComponentsInChildren<UnityEngine.UI.Toggle>(true)) {
                if (IsTickBox(toggle)) {
                    return s_vanillaToggle = toggle;
                }
            }
        }

        UnityEngine.UI.Toggle publicPosition = Minimap.instance ? Minimap.instance.m_publicPosition : null;
        // When neither is found, nothing is cached and the next call searches again.
        return IsTickBox(publicPosition) ? s_vanillaToggle = publicPosition : null;
    }

    private static bool IsTickBox(UnityEngine.UI.Toggle toggle) {
        // AddToggle relies on exactly this shape: two sprite Images with the tick nested inside
        // the frame.
        if (toggle
            && toggle.targetGraphic is UnityEngine.UI.Image frame
            && frame.sprite != null
            && toggle.graphic is UnityEngine.UI.Image mark
            && mark.sprite != null
            && mark.transform.IsChildOf(frame.transform)
            && mark.transform != frame.transform) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// How far the tick art is inset from each side of the box it sits in, as a fraction of the
    /// box, measured from the two images' own rects.
    /// </summary>
    private static float GetTickInset(UnityEngine.RectTransform box, UnityEngine.RectTransform tick) {
        float boxSize = box.rect.width > 0 ? box.rect.width : box.sizeDelta.x;
        float tickSize = tick.rect.width > 0 ? tick.rect.width : tick.sizeDelta.x;
        // A 40 wide box with a 30 wide tick gives 5 / 40 = 0.125. The fixed fraction is used when
        // either width is unusable or the tick is larger than the box.
        return boxSize > 0 && tickSize > 0 && tickSize <= boxSize ? (boxSize - tickSize) / 2 / boxSize : 15f / 190f;
    }

    /// <summary>
    /// Places the row just beneath the tab strip and moves the content that reaches into its band
    /// down below it. Runs only once.
    /// </summary>
    public void Place() {
        // A second pass would shift the content down again.
        if (placed) {
            return;
        }
        placed = true;

        // Measured in the window's own coordinates, from the top of the tab strip down.
        UnityEngine.Rect bounds = window.rect;
        float rowTop = UnityEngine.Mathf.Min(GetLocalY(tabs, true), bounds.yMax) - 4;

        UIHelpers.SetAnchors(row, UnityEngine.Vector2.up, UnityEngine.Vector2.one, new UnityEngine.Vector2(0.5f, 1));
        row.sizeDelta = new UnityEngine.Vector2(0, RowHeight);
        // Pivot and anchors sit at the window's top, so the row's top lands at rowTop - Gap.
        row.anchoredPosition = new UnityEngine.Vector2(0, rowTop - bounds.yMax - Gap);

        // Everything shifted must end below the band the row claims.
        float bandTop = rowTop - RowHeight - Gap;
        foreach (UnityEngine.RectTransform target in content) {
            float shift = GetLocalY(target, false) - bandTop;
            if (shift > 0) {
                // Lowers only the top edge; the bottom stays put, so the target gets shorter.
                target.offsetMax -= new UnityEngine.Vector2(0, shift);
            }
        }
    }

    /// <summary>
    /// Brings the toggles and the grid size up to the config - called when this menu opens, since
    /// either can be changed from the config manager between visits.
    /// </summary>
    public void Refresh() {
        foreach ((UnityEngine.UI.Toggle toggle, BepInEx.Configuration.ConfigEntry<bool> entry) in toggles) {
            // Without notify, the listener does not fire and save the config again.
            toggle.SetIsOnWithoutNotify(entry.Value);
        }
        gridSizeText.text = MainConfig.gridSize.Value + "%";
    }

    /// <summary>
    /// A labelled tick box bound to a config entry, which is saved whenever it changes.
    /// </summary>
    private void AddToggle(string label, BepInEx.Configuration.ConfigEntry<bool> entry) {
        UnityEngine.RectTransform item = CreateItem("Toggle " + label);

        // A clear image behind the whole item.
        UnityEngine.UI.Image gap = item.gameObject.AddComponent<UnityEngine.UI.Image>();
        // A raycast target spanning the item, so clicks on the label or the gaps reach the toggle;
        // the label itself ignores raycasts.
        gap.color = UnityEngine.Color.clear;

        UnityEngine.UI.Toggle source = GetVanillaToggle();
        // The vanilla toggle, when found, supplies its art - frame and tick both.
        bool borrowed = source;
        UnityEngine.UI.Image sourceFrame = borrowed ? source.targetGraphic as UnityEngine.UI.Image : null;
        UnityEngine.UI.Image sourceMark = borrowed ? source.graphic as UnityEngine.UI.Image : null;

        UnityEngine.RectTransform boxRect = CreateRect("Box", item);
        UnityEngine.UI.Image box = boxRect.gameObject.AddComponent<UnityEngine.UI.Image>();
        SetPreferredSize(box.gameObject, BoxSize, BoxSize);

        UnityEngine.RectTransform tickRect = CreateRect("Tick", box.rectTransform);
        UnityEngine.UI.Image tick = tickRect.gameObject.AddComponent<UnityEngine.UI.Image>();
        tick.raycastTarget = false;
        UIHelpers.SetAnchors(tick.rectTransform, UnityEngine.Vector2.zero, UnityEngine.Vector2.one, new UnityEngine.Vector2(0.5f, 0.5f));

        if (borrowed) {
            box.sprite = sourceFrame.sprite;
            box.type = sourceFrame.type;
            box.color = sourceFrame.color;
            tick.sprite = sourceMark.sprite;
            tick.type = sourceMark.type;
            tick.color = sourceMark.color;
            // Keeps the borrowed tick's proportions within its inset rect.
            tick.preserveAspect = true;

            // The tick keeps the same inset inside the box as in the vanilla art.
            float margin = BoxSize * GetTickInset(sourceFrame.rectTransform, sourceMark.rectTransform);
            // At an inset of 0.125 the margin is 26 * 0.125 = 3.25 on each side.
            tick.rectTransform.offsetMin = new UnityEngine.Vector2(margin, margin);
            tick.rectTransform.offsetMax = new UnityEngine.Vector2(-margin, -margin);
        }
        else {
            // A tinted button sprite as the box, with a plain orange tick inside it.
            box.sprite = UIHelpers.GetSprite("button");
            box.type = UnityEngine.UI.Image.Type.Sliced;
            box.color = new UnityEngine.Color(0.30f, 0.28f, 0.25f, 1);
            tick.color = s_tickColor;
            // Leaves a 16 by 16 tick in the 26 box.
            tick.rectTransform.offsetMin = new UnityEngine.Vector2(5, 5);
            tick.rectTransform.offsetMax = new UnityEngine.Vector2(-5, -5);
        }

        CreateText(label, item, label);

        UnityEngine.UI.Toggle control = item.gameObject.AddComponent<UnityEngine.UI.Toggle>();

        // The box takes the transition tint; the tick shows only while on.
        control.targetGraphic = box;
        control.graphic = tick;

        // A borrowed toggle also lends its transition and colours.
        if (borrowed) {
            control.transition = source.transition;
            control.colors = source.colors;
            control.toggleTransition = source.toggleTransition;
        }
        // Mouse only: controller navigation skips the row.
        control.navigation = new UnityEngine.UI.Navigation {
            mode = UnityEngine.UI.Navigation.Mode.None
        };

        // Set without notify so building the row saves nothing.
        control.SetIsOnWithoutNotify(entry.Value);
        control.onValueChanged.AddListener(value => {
            entry.Value = value;
            // Saved on every change, not when the menu closes.
            BetterBuildMenuPlugin.ConfigFile.Save();
        });

        toggles.Add((control, entry));
    }

    /// <summary>
    /// A square button labelled "-" or "+" that steps the grid size; it has no navigation, so it
    /// answers the mouse alone.
    /// </summary>
    private void AddButton(UnityEngine.RectTransform parent, string label, int change) {
        UnityEngine.RectTransform rect = CreateRect("Button " + label, parent);
        UnityEngine.UI.Image image = rect.gameObject.AddComponent<UnityEngine.UI.Image>();
        image.sprite = UIHelpers.GetSprite("button");
        image.type = UnityEngine.UI.Image.Type.Sliced;
        SetPreferredSize(image.gameObject, ButtonSize, ButtonSize);

        TMPro.TextMeshProUGUI buttonText = CreateText("Label", image.rectTransform, label);
        buttonText.alignment = TMPro.TextAlignmentOptions.Center;
        UIHelpers.SetAnchors(buttonText.rectTransform, UnityEngine.Vector2.zero, UnityEngine.Vector2.one, new UnityEngine.Vector2(0.5f, 0.5f));
        buttonText.rectTransform.offsetMin = UnityEngine.Vector2.zero;
        buttonText.rectTransform.offsetMax = UnityEngine.Vector2.zero;

        UnityEngine.UI.Button button = image.gameObject.AddComponent<UnityEngine.UI.Button>();
        button.targetGraphic = image;

        button.navigation = new UnityEngine.UI.Navigation {
            mode = UnityEngine.UI.Navigation.Mode.None
        };

        button.onClick.AddListener(() => {
            // Steps of 5 within 100 to 200; at 200, a plus click stays at 200. The label is
            // rewritten only by Refresh.
            MainConfig.gridSize.Value = UnityEngine.Mathf.Clamp(MainConfig.gridSize.Value + change, 100, 200);
            BetterBuildMenuPlugin.ConfigFile.Save();
        });
    }

    /// <summary>
    /// The grid size control - a label, a minus button, the current value and a plus button.
    /// </summary>
    private void AddGridSize() {
        UnityEngine.RectTransform item = CreateItem("Grid Size");

        CreateText("Label", item, "Grid size");
        AddButton(item, "-", -5);

        // Left empty here; the constructor's Refresh fills it.
        gridSizeText = CreateText("Value", item, "");
        gridSizeText.alignment = TMPro.TextAlignmentOptions.Center;
        // Reserves width so the plus button does not shift as the value's text width changes.
        gridSizeText.gameObject.AddComponent<UnityEngine.UI.LayoutElement>().minWidth = 46;

        AddButton(item, "+", 5);
    }

    /// <summary>
    /// A horizontally laid out group inside the row.
    /// </summary>
    private UnityEngine.RectTransform CreateItem(string name) {
        UnityEngine.RectTransform item = CreateRect(name, row);
        UnityEngine.UI.HorizontalLayoutGroup layout = item.gameObject.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();
        layout.spacing = 6;
        layout.childAlignment = UnityEngine.TextAnchor.MiddleLeft;
        layout.childControlWidth = true;
        layout.childControlHeight = true;
        layout.childForceExpandWidth = false;
        layout.childForceExpandHeight = false;
        return item;
    }

    /// <summary>
    /// A label styled for the row.
    /// </summary>
    private TMPro.TextMeshProUGUI CreateText(string name, UnityEngine.Transform parent, string value) {
        TMPro.TextMeshProUGUI textComponent = UIHelpers.CreateText(name, parent, fontTemplate);
        textComponent.fontSize = 17;
        textComponent.color = s_textColor;
        textComponent.alignment = TMPro.TextAlignmentOptions.Left;
        // Labels stay on one line, so the layout width follows the full text.
        textComponent.textWrappingMode = TMPro.TextWrappingModes.NoWrap;
        textComponent.raycastTarget = false;
        textComponent.text = value;
        return textComponent;
    }

    /// <summary>
    /// Gives a control a fixed minimum and preferred layout size.
    /// </summary>
    private static void SetPreferredSize(UnityEngine.GameObject gameObject, float width, float height) {
        UnityEngine.UI.LayoutElement element = gameObject.AddComponent<UnityEngine.UI.LayoutElement>();
        // Equal min and preferred sizes stop the layout from resizing the control.
        element.minWidth = element.preferredWidth = width;
        element.minHeight = element.preferredHeight = height;
    }

    private static UnityEngine.RectTransform CreateRect(string name, UnityEngine.Transform parent) {
        UnityEngine.RectTransform rect = new UnityEngine.GameObject(name, typeof(UnityEngine.RectTransform)).GetComponent<UnityEngine.RectTransform>();
        // false keeps the new rect's local defaults rather than compensating for the parent's
        // transform.
        rect.SetParent(parent, false);
        return rect;
    }
}

// The host's part: starts the plugin as BepInEx does, builds the world, carries out commands as the
// game and its one mouse pointer would (the game stand-in's methods, the UI's own events and handlers),
// and describes what is on screen. It never calls the plugin's own code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using BetterBuildMenu;
using HarmonyLib;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example;

/// <summary>
/// Drives the plugin from text commands. Each Execute call runs one command through Run, acts
/// through the UI's event handler interfaces or the game's own objects, runs frames, and returns
/// State's description of the screen.
/// </summary>
public sealed class Host : IDisposable
{
    /// <summary>
    /// Numbers are parsed and printed in the invariant culture, so "0.5" reads and prints the same
    /// on any machine locale.
    /// </summary>
    static readonly CultureInfo s_invariant = CultureInfo.InvariantCulture;

    /// <summary>
    /// The piece button the pointer is over, or null, so Hover can send it an exit before another
    /// button is entered.
    /// </summary>
    BuildUiPieceButton m_hovered;
    /// <summary>
    /// Set by quit; after that Execute rejects every command and Dispose does not quit a second
    /// time.
    /// </summary>
    bool m_quit;
    /// <summary>
    /// How many frames Execute runs after a successful command: reset to 1 for each command, set by
    /// frame and raised by file.
    /// </summary>
    int m_frames;

    public Host(string configFolder = null)
    {
        // With no folder given, the path is BepInEx/config under the working directory;
        // GetFullPath makes a relative argument absolute.
        Paths.ConfigPath = Path.GetFullPath(configFolder ?? Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config"));
        // ConfigPath is set on the line before, so the plugin added here finds its config file
        // under that folder.
        Plugin = new GameObject("BepInEx_Manager").AddComponent<BetterBuildMenuPlugin>();
        World = new World();
        SceneManager.LoadScene("main");
        Engine.RunFrame();
        // The scene load and the first frame have run, so each session starts with the build menu
        // closed.
        World.BuildUi.CloseBuildMenu();
    }

    public World World { get; }

    public BetterBuildMenuPlugin Plugin { get; }

    BuildUi Ui => World.BuildUi;

    RectTransform Window => (RectTransform)Ui.transform.Find("bar/SelectionWindow");

    Transform Find(string path) => World.Canvas ? World.Canvas.transform.Find(path) : null;

    public string Execute(string line)
    {
        // A null line counts as empty, and an empty command falls to the unknown command error.
        // For example "drag 10 -5" gives command "drag" and argument "10 -5".
        string[] words = (line ?? "").Trim().Split(' ', 2);
        m_frames = 1;
        string error = null;
        // As in Unity, an exception from the game or the plugin is logged and the frames go on.
        try
        {
            error = m_quit ? "the host has quit" : Run(words[0].ToLowerInvariant(), words.Length > 1 ? words[1].Trim() : "");
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
        // A rejected command runs no frames, so the game is left unchanged. After an exception the
        // error stays null, so the frames still run and the state is returned.
        RunFrames(error == null ? m_frames : 0);
        return error == null ? State() : "error: " + error;
    }

    // Carries out one command; returns an error, having changed nothing, or null.
    string Run(string command, string arg)
    {
        // The pattern applies only to these commands, which act on the open menu; the rest run
        // whether or not the menu is shown.
        if (!(Ui && Ui.gameObject.activeSelf) && command is "search" or "tag" or "hover" or "scroll" or "drag" or "resize" or "click")
        {
            return "the build menu is not open";
        }
        Transform target;
        switch (command)
        {
            case "open":
                return Ui ? Do(Ui.OpenBuildMenu) : "the build menu is gone";
            case "close":
                return Ui ? Do(Ui.CloseBuildMenu) : "the build menu is gone";
            case "frame":
                // TryParse writes straight into m_frames, so "frame 0" runs no frames at all. A
                // bad number leaves an error, and Execute then runs no frames either.
                return int.TryParse(arg, out m_frames) && m_frames >= 0 ? null : "frame takes a number of frames";
            case "search":
                // The field is selected before its text changes, as a player clicks into it before
                // typing.
                Ui.m_searchField.Select();
                Ui.m_searchField.text = arg;
                return null;
            case "tag":
                // "all" means the show-all button. Other tags match by numeric id or by localized
                // name in any case, so "tag walls" finds the tag whose name localizes to "Walls".
                BuildUiTagButton tag = arg == "all" ? Ui.m_showAllTagsButton : Ui.m_tagButtons.Find(t =>
                    t.m_tagId.ToString(s_invariant) == arg || Localization.instance.Localize(t.m_displayName).Equals(arg, StringComparison.OrdinalIgnoreCase));
                return tag ? Click(tag.gameObject) : "no tag " + arg;
            case "hover":
                List<BuildUiPieceButton> shown = ShownPieces();
                // The index is 1-based over ShownPieces' order: with 13 shown, "hover 13" is the
                // last one and "hover 0" is an error.
                return arg == "none" ? Do(() => Hover(null))
                    : int.TryParse(arg, out int n) && n >= 1 && n <= shown.Count ? Do(() => Hover(shown[n - 1])) : "hover takes 1.." + shown.Count + " or none";
            case "pointer":
                // Only the position changes; no pointer event is sent.
                return TryVector(arg, out Vector2 point) ? Do(() => ZInput.pointerPosition = point) : "pointer takes X Y";
            case "mouse":
                return arg is "on" or "off" ? Do(() => ZInput.m_mouseActive = arg == "on") : "mouse takes on or off";
            case "scroll":
                // Valid values run from 0 to 1; in a Unity ScrollRect, 1 is the top and 0 is the
                // bottom.
                return float.TryParse(arg, NumberStyles.Float, s_invariant, out float scroll) && scroll >= 0f && scroll <= 1f
                    ? Do(() => Ui.m_pieceScrollRect.verticalNormalizedPosition = scroll) : "scroll takes 0..1";
            case "select":
                return World.Pieces.TryGetValue(arg, out Piece piece) ? Do(() => World.Player.SetSelectedPiece(piece))
                    : "no piece " + arg + " (" + string.Join(", ", World.Pieces.Keys) + ")";
            case "drag":
                return Drag(Window.gameObject, arg, false);
            case "resize":
                // The grip is dragged only while it is active in the hierarchy, and it is hovered
                // first, because grip is true.
                target = Window.Find("Resizer");
                return target && target.gameObject.activeInHierarchy ? Drag(target.gameObject, arg, true) : "no grip is shown";
            case "click":
                target = Window.Find("BetterBuildMenu Options");
                // Toggles are tried before buttons. FindDeep matches names in any case, so "click
                // grid" can find "Toggle Grid".
                target = target ? FindDeep(target, "Toggle " + arg) ?? FindDeep(target, "Button " + arg) : null;
                return target ? Click(target.gameObject) : "no control " + arg + " in the options row";
            case "file":
                // file changes the config file on disk and waits for the watcher; window below
                // sets the entry in memory.
                return TrySetting(arg, out string section, out string key, out string value) ? EditFile(section, key, value) : "file takes SECTION/KEY=VALUE";
            case "window":
                return TrySetting(arg, out section, out key, out value) ? SetInWindow(section, key, value) : "window takes SECTION/KEY=VALUE";
            case "language":
                return arg.Length > 0 ? Do(() => Localization.instance.SetLanguage(arg)) : "language takes a name";
            case "settings":
                target = Menu.instance ? Menu.instance.m_menuDialog.Find("ModSettings Button") : null;
                return target ? Click(target.gameObject) : "the game's menu has no mod settings button";
            case "row":
                return EditRow(arg);
            case "title":
                target = Find("ModSettings Window/Title");
                return target ? Drag(target.gameObject, arg, false) : "the settings window is not open";
            case "quit":
                // The hovered piece gets its exit before anything is destroyed. Destroy is
                // deferred until the frame ends, so a frame is run to finish removing the menu
                // before the plugin's object goes.
                Hover(null);
                if (Ui)
                {
                    Object.Destroy(Ui.gameObject);
                    Engine.RunFrame();
                }
                Object.Destroy(Plugin.gameObject);
                m_quit = true;
                return null;
            default:
                return "unknown command " + command + " (open close frame search tag hover pointer mouse scroll select drag resize click file window language settings row title quit)";
        }
    }

    /// <summary>
    /// Wraps a void call in Run's convention that null means success.
    /// </summary>
    static string Do(Action action)
    {
        action();
        return null;
    }

    // The pointer leaves the hovered piece (if another) and enters this one, at its centre.
    void Hover(BuildUiPieceButton button)
    {
        // An exit is sent only on a change of button, so hovering the same button twice sends a
        // second enter with no exit between. The exit uses the current pointer, the enter the new
        // button's centre.
        if (m_hovered && m_hovered != button)
        {
            Send<IPointerExitHandler>(m_hovered.gameObject, h => h.OnPointerExit(PointAt(ZInput.pointerPosition)));
        }
        m_hovered = button;
        if (button)
        {
            Send<IPointerEnterHandler>(button.gameObject, h => h.OnPointerEnter(PointAt(Centre(button.gameObject))));
        }
    }

    string Click(GameObject target)
    {
        // Clearing the hover first sends any hovered piece its exit before the click. Only the
        // click handler is sent, with no press or release.
        Hover(null);
        PointerEventData data = PointAt(Centre(target));
        Send<IPointerClickHandler>(target, h => h.OnPointerClick(data));
        return null;
    }

    // Presses on the target's centre and moves by DX, DY in four steps, a frame each. A grip is
    // entered a quarter second before (so it has faded in) and left after.
    string Drag(GameObject target, string arg, bool grip)
    {
        if (!TryVector(arg, out Vector2 move))
        {
            return "drag, resize and title take DX DY";
        }
        Hover(null);
        PointerEventData data = PointAt(Centre(target));
        if (grip)
        {
            Send<IPointerEnterHandler>(target, h => h.OnPointerEnter(data));
            // 15 frames of 1/60 s make the quarter second the grip needs to fade in.
            RunFrames(15);
        }
        // dragging stays true from the begin event to the end event, as it does during a real
        // drag.
        data.dragging = true;
        Send<IBeginDragHandler>(target, h => h.OnBeginDrag(data));
        Vector2 start = data.position;
        for (int i = 1; i <= 4; i++)
        {
            // With "drag 40 -20", the four steps go to (10,-5), (20,-10), (30,-15) and (40,-20)
            // from the start.
            Vector2 next = start + move * (i / 4f);
            // The delta is taken before position moves on, so each event carries the step since
            // the last one: (10,-5) in the example above.
            data.delta = next - data.position;
            data.position = PointAt(next).position;
            Send<IDragHandler>(target, h => h.OnDrag(data));
            RunFrames(1);
        }
        Send<IEndDragHandler>(target, h => h.OnEndDrag(data));
        data.dragging = false;
        if (grip)
        {
            Send<IPointerExitHandler>(target, h => h.OnPointerExit(data));
        }
        return null;
    }

    // As a text editor would: the key's line under [SECTION] is replaced, or the key or section added;
    // then frames of 1/60 s pass the watcher's 1000 ms interval.
    string EditFile(string section, string key, string value)
    {
        // Lines are written as "key = value".
        string path = Plugin.Config.ConfigFilePath, entry = key + " = " + value;
        // A missing file starts empty and is created by the write below.
        List<string> lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
        int header = lines.FindIndex(l => l.Trim() == "[" + section + "]");
        // A section ends at the next line that starts with '[', or at the end of the file when
        // there is none.
        int end = header < 0 ? -1 : lines.FindIndex(header + 1, l => l.TrimStart().StartsWith('['));
        end = end < 0 ? lines.Count : end;
        // The search covers only the section's body: with the header at index 3 and the next
        // header at 8, it checks 4 to 7. Lines starting with '#' and lines without '=' are
        // skipped.
        int at = header < 0 ? -1 : lines.FindIndex(header + 1, end - header - 1, l => !l.TrimStart().StartsWith('#') && l.Split('=')[0].Trim() == key && l.Contains('='));
        if (header < 0)
        {
            // A missing section is appended at the end of the file, after a blank line.
            lines.AddRange(new[] { "", "[" + section + "]", entry });
        }
        else if (at < 0)
        {
            // A missing key goes at the end of its section, before the next header.
            lines.Insert(end, entry);
        }
        else
        {
            lines[at] = entry;
        }
        File.WriteAllLines(path, lines);
        // 65 frames of 1/60 s are about 1083 ms.
        m_frames = 65;
        return null;
    }

    string SetInWindow(string section, string key, string value)
    {
        // Section and key match in any case across all of the plugin's config entries.
        ConfigEntryBase entry = Plugin.Config.Values.FirstOrDefault(e =>
            e.Definition.Section.Equals(section, StringComparison.OrdinalIgnoreCase) && e.Definition.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
        try
        {
            // A null entry skips the set here; it is reported on the return below.
            entry?.SetSerializedValue(value);
        }
        catch (Exception e) when (e is FormatException or ArgumentException or OverflowException or InvalidCastException)
        {
            // Only these parse failures become an error; any other exception reaches Execute's
            // catch, which logs it.
            return "bad value " + value + " for " + entry.SettingType.Name;
        }
        return entry == null ? "no setting " + section + "/" + key : Do(SynchronizationManager.CloseConfigurationWindow);
    }

    // A tick box is clicked when its value differs; a field is typed into and ended with Enter,
    // which raises onEndEdit.
    string EditRow(string arg)
    {
        Transform window = Find("ModSettings Window");
        // The split is at the first '=', so a value may itself contain '='.
        string[] parts = arg.Split('=', 2);
        if (!window || parts.Length < 2)
        {
            return window ? "row takes KEY=VALUE" : "the settings window is not open";
        }
        string key = parts[0].Trim(), value = parts[1].Trim();
        // Only the window's direct children are searched, by the name "Row KEY" or by a name
        // ending in "/KEY".
        Transform row = window.Cast<Transform>().FirstOrDefault(r =>
            r.name.Equals("Row " + key, StringComparison.OrdinalIgnoreCase) || r.name.EndsWith("/" + key, StringComparison.OrdinalIgnoreCase));
        Toggle toggle = row ? row.GetComponentInChildren<Toggle>(true) : null;
        if (!row || toggle)
        {
            // A tick box whose value already matches is not clicked, so no change event fires.
            return !row ? "no row " + key : !bool.TryParse(value, out bool on) ? "row " + key + " takes true or false" : toggle.isOn == on ? null : Click(toggle.gameObject);
        }
        TMP_InputField field = row.GetComponentInChildren<TMP_InputField>(true);
        // The field is clicked first so it takes the focus before its text is set.
        Click(field.gameObject);
        field.text = value;
        field.onEndEdit.Invoke(field.text);
        return null;
    }

    public string State()
    {
        StringBuilder s = new StringBuilder();
        // Counts every method patched by any Harmony instance, not only the plugin's.
        int patched = Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m)?.Owners.Count > 0);
        s.Append("menu: ").Append(!Ui ? "gone" : Ui.gameObject.activeSelf ? "open" : "closed")
            .Append(", plugin ").Append(Plugin ? "running" : "gone").Append(", ").Append(patched).AppendLine(" methods patched");
        if (Ui)
        {
            MenuState(s);
        }
        TooltipState(s);
        GameObject selected = EventSystem.current ? EventSystem.current.currentSelectedGameObject : null;
        s.Append("selected: ").Append(Label(selected));
        // Neighbours are listed only for explicit navigation, where the code sets them itself.
        if (selected && selected.TryGetComponent(out Selectable selectable) && selectable.navigation.mode == Navigation.Mode.Explicit)
        {
            Navigation nav = selectable.navigation;
            s.Append("; up ").Append(Label(nav.selectOnUp)).Append(", down ").Append(Label(nav.selectOnDown))
                .Append(", left ").Append(Label(nav.selectOnLeft)).Append(", right ").Append(Label(nav.selectOnRight));
        }
        s.AppendLine().Append("cursor: ").Append(Cursor.CurrentTexture ? "custom " + Cursor.CurrentTexture.name + " hotspot " + Cursor.CurrentHotspot : "system")
            .Append(", pointer ").Append(ZInput.pointerPosition).Append(", mouse ").AppendLine(ZInput.m_mouseActive ? "on" : "off");
        Transform info = Hud.instance ? Hud.instance.m_buildHud.transform.Find("SelectedInfo") : null;
        if (info)
        {
            // With no CanvasGroup the panel is drawn fully, so 1 is printed.
            s.Append("game info panel alpha ").AppendLine(info.TryGetComponent(out CanvasGroup group) ? Number(group.alpha) : "1");
        }
        Transform settings = Find("ModSettings Window");
        s.Append("settings window: ").AppendLine(settings ? "at " + ((RectTransform)settings).anchoredPosition : "closed");
        // Only children named "Row ..." are listed; name[4..] strips "Row ".
        foreach (Transform row in settings ? settings.Cast<Transform>().Where(r => r.name.StartsWith("Row ")) : Enumerable.Empty<Transform>())
        {
            Toggle toggle = row.GetComponentInChildren<Toggle>(true);
            s.Append("  ").Append(row.name[4..]).Append(" = ").AppendLine(toggle ? (toggle.isOn ? "true" : "false") : row.GetComponentInChildren<TMP_InputField>(true).text);
        }
        return s.ToString().TrimEnd();
    }

    void MenuState(StringBuilder s)
    {
        RectTransform window = Window;
        Transform grip = window.Find("Resizer");
        // The grip reads "none" if absent, "hidden" if inactive, and otherwise its CanvasGroup
        // alpha.
        s.Append("panel: at ").Append(window.anchoredPosition).Append(" size ").Append(window.rect.size).Append(", grip ")
            .AppendLine(!grip ? "none" : !grip.gameObject.activeSelf ? "hidden" : "alpha " + Number(grip.GetComponent<CanvasGroup>().alpha));

        // Tag texts with their colour tags named, the current tag starred.
        s.Append("tags: ").AppendLine(!Ui.m_tagListContainer.gameObject.activeSelf ? "hidden" : Number(Ui.m_tagListContainer.rect.width) + " wide:"
            + string.Join(" |", Ui.m_tagButtons.Prepend(Ui.m_showAllTagsButton).Select(t => (t.m_tagId == Ui.m_currentTagId ? " *" : " ")
            + Regex.Replace(t.m_textMeshes[0].text, "<color=#(\\w{6})>(.*?)</color>", m => m.Groups[2].Value + "{" + ColorName(Hex(m.Groups[1].Value)) + "}"))));

        Transform options = window.Find("BetterBuildMenu Options");
        // t.name[7..] strips "Toggle " from each toggle's name.
        s.Append("options: ").AppendLine(!options ? "none" : string.Concat(options.GetComponentsInChildren<Toggle>(true).Select(t => t.name[7..] + (t.isOn ? " on, " : " off, ")))
            + "grid size " + FindDeep(options, "Value").GetComponent<TMP_Text>().text + "; row y " + Number(((RectTransform)options).anchoredPosition.y)
            + ", pieces top " + Number(Ui.m_pieceView.offsetMax.y));

        ScrollRect scroll = Ui.m_pieceScrollRect;
        List<BuildUiPieceButton> shown = ShownPieces();
        GridLayoutGroup grid = scroll.content.GetComponent<GridLayoutGroup>();
        // The cell size is taken from the first shown button; with none shown the grid line reads
        // "nothing shown".
        Vector2 cell = shown.Count > 0 ? ((RectTransform)shown[0].transform).sizeDelta : Vector2.zero;
        // The content's height counts the rows of the whole filtered list.
        float rows = (scroll.content.rect.height - grid.padding.top - grid.padding.bottom + grid.spacing.y) / (cell.y + grid.spacing.y);
        // Columns are counted as distinct x positions. "pooled" includes inactive buttons, which
        // ShownPieces leaves out.
        s.Append("grid: ").Append(shown.Count == 0 ? "nothing shown" : shown.Count + " shown in " + shown.Select(b => ((RectTransform)b.transform).anchoredPosition.x).Distinct().Count()
            + " columns, " + Mathf.RoundToInt(rows) + " rows in all, cell " + cell).Append(", ").Append(scroll.content.GetComponentsInChildren<BuildUiPieceButton>(true).Length)
            .Append(" pooled, scroll ").AppendLine(Number(scroll.verticalNormalizedPosition));
        for (int i = 0; i < shown.Count; i++)
        {
            BuildUiPieceButton button = shown[i];
            Transform caption = button.transform.Find("Caption");
            RawImage model = FindDeep(button.transform, "Model")?.GetComponent<RawImage>();
            bool modelled = model && model.gameObject.activeSelf;
            // The tint comes from the live model when one is shown, otherwise from the icon; white
            // is not printed.
            Color tint = modelled ? model.color : button.m_icon.color;
            s.Append("  ").Append(i + 1).Append(' ').Append(button.Piece.name)
                .Append(caption && caption.gameObject.activeSelf ? " \"" + caption.GetComponent<TMP_Text>().text + "\"" : "")
                .Append(modelled ? " model" : button.m_icon.enabled ? " icon" : " blank").AppendLine(tint == Color.white ? "" : " tint " + ColorName(tint));
        }
        BuildUiPieceButton special = Ui.m_specialPieceButton;
        s.Append("special: ").AppendLine(special && special.gameObject.activeInHierarchy ? special.Piece.name : "none");
    }

    void TooltipState(StringBuilder s)
    {
        Transform tooltip = Find("BetterBuildMenu Tooltip");
        if (!tooltip || !tooltip.gameObject.activeSelf)
        {
            s.Append("tooltip: ").AppendLine(tooltip ? "hidden" : "none");
            return;
        }
        // Each active requirement row prints its icon sprite's name, its amount text and the
        // amount's colour name.
        IEnumerable<string> needs = tooltip.Find("Info/Requirements").Cast<Transform>().Where(r => r.gameObject.activeSelf).Select(r => r.Find("Icon").GetComponent<Image>().sprite?.name
            + " " + r.Find("Amount").GetComponent<TMP_Text>().text + " " + ColorName(r.Find("Amount").GetComponent<TMP_Text>().color));
        RectTransform rect = (RectTransform)tooltip;
        s.Append("tooltip: \"").Append(tooltip.Find("Info/Name").GetComponent<TMP_Text>().text).Append("\" \"").Append(tooltip.Find("Info/Description").GetComponent<TMP_Text>().text)
            .Append("\" needs ").Append(needs.Any() ? string.Join(", ", needs) : "nothing").Append("; ")
            .Append(tooltip.Find("Preview/Model").gameObject.activeSelf ? "model turned " + LiveYaw() : "icon " + tooltip.Find("Preview/Icon").GetComponent<Image>().sprite?.name)
            .Append("; at ").Append(rect.anchoredPosition).Append(" pivot ").Append(rect.pivot).AppendLine();
    }

    // Which way the live model's camera looks round it, in degrees; it starts 30° to one side (330°).
    static string LiveYaw()
    {
        GameObject rig = Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(g => g.name == "BetterBuildMenu models");
        Vector3 forward = rig ? rig.transform.Find("Camera").forward : Vector3.zero;
        // Atan2(x, z) is the forward heading in degrees. Facing (0,0,1) gives 540 % 360 = 180°,
        // facing (0,0,-1) gives 0°, and facing (-1,0,0) gives 270°. Without a rig the forward is
        // zero and 180° is printed.
        return Number((float)((540.0 - Math.Atan2(forward.x, forward.z) * Mathf.Rad2Deg) % 360.0)) + "°";
    }

    // The active grid buttons in grid order: by row from the top, then by column.
    List<BuildUiPieceButton> ShownPieces() => Ui.m_pieceScrollRect.content.GetComponentsInChildren<BuildUiPieceButton>()
        .OrderBy(b => -((RectTransform)b.transform).anchoredPosition.y).ThenBy(b => ((RectTransform)b.transform).anchoredPosition.x).ToList();

    // A piece button by its piece, anything else by its name.
    static string Label(Component component) => Label(component ? component.gameObject : null);

    static string Label(GameObject target) =>
        !target ? "none" : target.TryGetComponent(out BuildUiPieceButton button) && button.Piece ? "piece " + button.Piece.name : target.name;

    /// <summary>
    /// Must run before another Host is built in the same process. It destroys every GameObject,
    /// inactive prefabs included, and runs a frame to finish the destroys. It then resets the
    /// static language and ZInput values the next Host would otherwise inherit.
    /// </summary>
    public void Dispose()
    {
        if (!m_quit)
        {
            Execute("quit");
        }
        foreach (GameObject gameObject in Resources.FindObjectsOfTypeAll<GameObject>())
        {
            Object.Destroy(gameObject);
        }
        RunFrames(1);
        Localization.instance.SetLanguage("English");
        ZInput.m_mouseActive = true;
        ZInput.pointerPosition = Vector2.zero;
    }

    static void RunFrames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.RunFrame();
        }
    }

    /// <summary>
    /// Only components on the target itself are reached, not its parents or children. Handlers that
    /// are not active, enabled Behaviours are skipped.
    /// </summary>
    static void Send<T>(GameObject target, Action<T> action) where T : class
    {
        foreach (T handler in target.GetComponents<T>())
        {
            if (handler is Behaviour behaviour && behaviour.isActiveAndEnabled)
            {
                action(handler);
            }
        }
    }

    // The mouse pointer goes there; without a mouse the event is all there is.
    static PointerEventData PointAt(Vector2 position)
    {
        // With the mouse off the pointer stays where it was, and the event still carries the
        // position.
        ZInput.pointerPosition = ZInput.m_mouseActive ? position : ZInput.pointerPosition;
        return new PointerEventData(EventSystem.current) { position = position, button = PointerEventData.InputButton.Left };
    }

    static Vector2 Centre(GameObject target)
    {
        Vector3[] corners = new Vector3[4];
        ((RectTransform)target.transform).GetWorldCorners(corners);
        // GetWorldCorners lists bottom-left first and top-right third, so their midpoint is the
        // centre.
        return (corners[0] + corners[2]) / 2f;
    }

    /// <summary>
    /// Depth-first search for the first descendant with the name in any case; the root itself is
    /// not checked.
    /// </summary>
    static Transform FindDeep(Transform root, string name)
    {
        foreach (Transform child in root)
        {
            Transform found = child.name.Equals(name, StringComparison.OrdinalIgnoreCase) ? child : FindDeep(child, name);
            if (found)
            {
                return found;
            }
        }
        return null;
    }

    static bool TryVector(string arg, out Vector2 vector)
    {
        string[] parts = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        vector = default;
        // There must be exactly two numbers: "10 -5" gives (10, -5), while "10" or "1 2 3" fail.
        return parts.Length == 2 && float.TryParse(parts[0], NumberStyles.Float, s_invariant, out vector.x)
            && float.TryParse(parts[1], NumberStyles.Float, s_invariant, out vector.y);
    }

    static bool TrySetting(string arg, out string section, out string key, out string value)
    {
        // "General/Grid size = 5" gives section "General", key "Grid size" and value "5". The
        // section cannot hold '/' or '=', the key can hold '/', and the value may hold anything.
        Match match = Regex.Match(arg, "^([^/=]+)/([^=]+)=(.*)$");
        section = match.Groups[1].Value.Trim();
        key = match.Groups[2].Value.Trim();
        value = match.Groups[3].Value.Trim();
        return match.Success;
    }

    /// <summary>
    /// Prints up to two decimals: 0.5 prints "0.5", 1 prints "1" and 0.333 prints "0.33".
    /// </summary>
    static string Number(float value) => value.ToString("0.##", s_invariant);

    /// <summary>
    /// Two hex digits per channel, always fully opaque.
    /// </summary>
    static Color Hex(string rgb) => new Color32(Convert.ToByte(rgb[..2], 16), Convert.ToByte(rgb[2..4], 16), Convert.ToByte(rgb[4..], 16), 255);

    // Opaque shades between black and white are all grey.
    static string ColorName(Color c)
    {
        Color32 c32 = c;
        // Equal channels give grey, as in (128,128,128,255). Black prints "#000000", and any alpha
        // below 255 is appended, so half-transparent white prints "#FFFFFF80".
        return c == Color.white ? "white" : c == Color.red ? "red" : c32.r == c32.g && c32.g == c32.b && c32.a == 255 && c32.r is > 0 and < 255 ? "grey"
            : "#" + c32.r.ToString("X2") + c32.g.ToString("X2") + c32.b.ToString("X2") + (c32.a < 255 ? c32.a.ToString("X2") : "");
    }
}

/*
 * Runs each build menu job from start to finish. Every test starts a Host on a new config folder
 * and drives it with text commands such as open, tag, search, window, click, drag, hover and
 * frame. It then checks the game's build UI objects, the live MainConfig values and the saved
 * config file. A change has to reach both the live value and the file, since tests read it back
 * both ways. Tests that use one folder for two Host instances check that a restart reads what the
 * first run saved. The Support helpers find the grid, window, tooltip and info panel by their
 * names in the hierarchy.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using Example;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static BetterBuildMenu.Tests.Support;

namespace BetterBuildMenu.Tests;

// One test a job of JOBS.md, each driving the host as the user does.
public class JobTests
{
    [Fact]
    public void J1_Start_binds_and_saves_the_settings_and_a_restart_reads_them()
    {
        string folder = Folder();
        using (Host host = new Host(folder))
        {
            ConfigFile config = host.Plugin.Config;
            // Thirteen entries spread over the five sections below; the mod settings window in J16
            // shows one row for each.
            Assert.Equal(13, config.Count);
            Assert.Equal(new[] { "General Settings", "Panel", "Grid", "Tooltip", "Search" }, config.Keys.Select(d => d.Section).Distinct());
            string text = ConfigText(host);
            // Each bound key must already be written to the file as "Key = ", so defaults are
            // saved on start, not only when a value changes.
            Assert.All(config.Keys, d => Assert.Contains(d.Key + " = ", text));
            // This is set through the settings window in the first run, so the second Host on the
            // same folder has to read it back from the file.
            host.Execute("window Grid/Grid Size=170");
        }
        using (Host host = new Host(folder))
        {
            host.Execute("open");
            Assert.Equal(170, MainConfig.gridSize.Value);
            // The 64 unit base cell at 170% is 108.8, which rounds to 109.
            Assert.Equal(109f, Cell(host.World).x);
        }
    }

    [Fact]
    public void J2_Grid_pools_buttons_for_the_rows_in_view_and_reuses_them()
    {
        using Host host = new Host(Folder());
        World world = host.World;
        BuildUi ui = world.BuildUi;
        host.Execute("open");
        // On open the All tag shows all twelve pieces, and the repair piece sits apart in the
        // special button, not in the grid.
        Assert.Equal(12, Shown(world).Count);
        Assert.Equal("repair", ui.m_specialPieceButton.Piece.name);
        Assert.True(ui.m_specialPieceButton.gameObject.activeInHierarchy);
        // At default settings a cell is 28 units taller than it is wide; in J7, turning captions
        // off makes the cell square.
        Assert.Equal(28f, Cell(world).y - Cell(world).x);
        host.Execute("tag Walls");
        // Names come back in grid order, so this also checks the order within the Walls tag.
        Assert.Equal(new[] { "wood_wall", "stone_wall", "wood_door", "iron_fence" }, Names(world));

        // A narrow, low panel: two columns, a viewport shorter than a cell.
        host.Execute("tag all");
        // Negative extra width and height shrink the panel below its base size.
        host.Execute("window Panel/Panel Extra Width=-600");
        host.Execute("window Panel/Panel Extra Height=-300");
        // The tag list must shrink to 250 wide and keep its left edge on the window's left edge
        // (corner 0 is bottom-left).
        Assert.Equal(250f, ui.m_tagListContainer.rect.width);
        Vector3[] list = new Vector3[4], window = new Vector3[4];
        ui.m_tagListContainer.GetWorldCorners(list);
        Window(world).GetWorldCorners(window);
        Assert.Equal(window[0].x, list[0].x);
        string[] top = Names(world);
        // Only the rows in view get pooled buttons, so between one and eleven of the twelve pieces
        // are active.
        Assert.InRange(top.Length, 1, 11);
        Assert.Equal("wood_wall", top[0]);
        // A normalized position of 0 is the bottom of a Unity ScrollRect, so the last rows come
        // into view.
        host.Execute("scroll 0");
        string[] bottom = Names(world);
        Assert.Equal("forge", bottom[^1]);
        // The top row's buttons are reused for the bottom rows rather than kept alongside them.
        Assert.DoesNotContain("wood_wall", bottom);
    }

    [Fact]
    public void J3_Search_filters_over_all_tags_in_either_mode()
    {
        using Host host = new Host(Folder());
        World world = host.World;
        host.Execute("open");
        host.Execute("tag Walls");
        host.Execute("search wood iron");
        // A search drops the chosen tag: the tag id becomes -1, so results come from all tags, not
        // just Walls.
        Assert.Equal(-1, world.BuildUi.m_currentTagId);
        Assert.Equal(new[] { "iron_fence" }, Names(world));
        // The mode is switched on the same open menu, so the window change must apply without
        // reopening.
        host.Execute("window Search/Search Mode=Vanilla");
        host.Execute("search stone wall");
        Assert.Equal(new[] { "stone_wall" }, Names(world));
        // An empty search restores the full list of twelve.
        host.Execute("search");
        Assert.Equal(12, Names(world).Length);
    }

    [Fact]
    public void J4_Tag_buttons_show_their_piece_counts_in_grey()
    {
        using Host host = new Host(Folder());
        BuildUi ui = host.World.BuildUi;
        host.Execute("open");
        // The count follows the label as TextMeshPro rich text in grey #A0A0A0.
        Assert.Equal("All <color=#A0A0A0>(12)</color>", ui.m_showAllTagsButton.m_textMeshes[0].text);
        // Crafting holds the workbench, chest and forge; the repair piece is not counted.
        Assert.Equal(
            new[] { "Walls <color=#A0A0A0>(4)</color>", "Floors <color=#A0A0A0>(5)</color>", "Crafting <color=#A0A0A0>(3)</color>" },
            ui.m_tagButtons.Select(t => t.m_textMeshes[0].text));
    }

    [Fact]
    public void J5_Dragging_moves_the_panel_saved_and_restored()
    {
        string folder = Folder();
        using (Host host = new Host(folder))
        {
            host.Execute("open");
            host.Execute("drag 100 -40");
            Near(new Vector2(100f, -40f), Window(host.World).anchoredPosition);
            string text = ConfigText(host);
            // The trailing \n pins the whole saved value, so a longer number such as 1000 cannot
            // pass as a match for 100.
            Assert.Contains("Panel Position X = 100\n", text);
            Assert.Contains("Panel Position Y = -40\n", text);
            host.Execute("window Panel/Can Move Panel=false");
            host.Execute("drag 50 50");
            // With Can Move Panel off, the same kind of drag must leave the panel where it was.
            Near(new Vector2(100f, -40f), Window(host.World).anchoredPosition);
        }
        using (Host host = new Host(folder))
        {
            // No open command runs here: the saved position is already applied when the second
            // Host starts.
            Near(new Vector2(100f, -40f), Window(host.World).anchoredPosition);
        }
    }

    [Fact]
    public void J6_The_grip_resizes_the_panel_and_the_grid_reflows()
    {
        using Host host = new Host(Folder());
        World world = host.World;
        host.Execute("open");
        GameObject grip = Window(world).Find("Resizer").gameObject;
        CanvasGroup fade = grip.GetComponent<CanvasGroup>();
        // The grip starts fully transparent and only fades in while the pointer rests on it.
        Assert.Equal(0f, fade.alpha);
        // The pointer rests on the grip: it fades in.
        grip.GetComponent<IPointerEnterHandler>().OnPointerEnter(new PointerEventData(EventSystem.current));
        // Twenty frames give the fade time to finish; the test does not pin the fade's speed.
        host.Execute("frame 20");
        Assert.Equal(1f, fade.alpha);
        int columns = Columns(world);
        // Right and down: wider and taller; the pointer leaves the grip after the drag.
        host.Execute("resize 200 -100");
        Assert.Equal(200f, MainConfig.panelExtraWidth.Value);
        Assert.Equal(360f, MainConfig.panelExtraHeight.Value);
        Assert.Contains("Panel Extra Width = 200\n", ConfigText(host));
        Assert.True(Columns(world) > columns);
        host.Execute("frame 20");
        // After the drag the pointer has left the grip, so it fades back out.
        Assert.Equal(0f, fade.alpha);
        host.Execute("window Panel/Can Resize Panel=false");
        // Turning Can Resize Panel off deactivates the grip object itself, not just its fade.
        Assert.False(grip.activeSelf);
    }

    [Fact]
    public void J7_The_options_row_sits_under_the_tabs_and_sets_its_settings()
    {
        using Host host = new Host(Folder());
        World world = host.World;
        host.Execute("open");
        // The row is found by its name under the window; LayoutTests looks it up by the same name.
        RectTransform row = (RectTransform)Window(world).Find("BetterBuildMenu Options");
        Vector3[] tabs = new Vector3[4], options = new Vector3[4], pieces = new Vector3[4];
        world.BuildUi.m_tabContainer.GetWorldCorners(tabs);
        row.GetWorldCorners(options);
        world.BuildUi.m_pieceView.GetWorldCorners(pieces);
        // Corner 0 is bottom-left and corner 1 is top-left. The tab strip's bottom must lie above
        // the row's top, and the row's bottom must be at or above the piece view's top, so the
        // three do not overlap.
        Assert.True(tabs[0].y > options[1].y && options[0].y >= pieces[1].y);

        // The Captions toggle writes both the live setting and the file. The cells lose their
        // caption height, so width equals height.
        host.Execute("click Captions");
        Assert.False(MainConfig.showCaptions.Value);
        Assert.Contains("Show Captions = false\n", ConfigText(host));
        Assert.Equal(Cell(world).x, Cell(world).y);
        // One + step sets the grid size to 150, and the row's value label follows as a percent.
        host.Execute("click +");
        Assert.Equal(150, MainConfig.gridSize.Value);
        Assert.Equal("150%", Text(row, "Grid Size/Value"));
        host.Execute("window Grid/Show Captions=true");
        // A change made in the settings window flows back to the toggle in the open row.
        Assert.True(row.Find("Toggle Captions").GetComponent<Toggle>().isOn);
    }

    [Fact]
    public void J8_Grid_size_scales_the_cells_rounded_and_the_columns_follow()
    {
        using Host host = new Host(Folder());
        World world = host.World;
        host.Execute("open");
        host.Execute("window Grid/Grid Size=100");
        // At 100% the cell is the 64 unit base wide and 64 + 28 = 92 high.
        Assert.Equal(new Vector2(64f, 92f), Cell(world));
        Assert.Equal(12, Columns(world));
        // 64 x 105% = 67.2, rounded to 67.
        host.Execute("click +");
        // Only the width is scaled and rounded; the 28 is added afterwards, so 67 + 28 = 95.
        Assert.Equal(new Vector2(67f, 95f), Cell(world));
        host.Execute("window Grid/Grid Size=200");
        // At 200, which is the top of the range, + leaves the value unchanged.
        host.Execute("click +");
        Assert.Equal(200, MainConfig.gridSize.Value);
        Assert.Equal(new Vector2(128f, 156f), Cell(world));
        // 128 = 64 x 2 and 156 = 128 + 28; doubling the cell halves the columns from 12 to 6.
        Assert.Equal(6, Columns(world));
    }

    [Fact]
    public void J9_Grid_pieces_get_cached_stills_except_the_tools()
    {
        using Host host = new Host(Folder());
        World world = host.World;
        host.Execute("open");
        // Each button draws its still into the RawImage at Square/Model. The button is looked up
        // by piece name among the shown ones.
        RawImage Model(string piece) => Button(world, piece).transform.Find("Square/Model").GetComponent<RawImage>();
        // Right after open, at least one button already shows its model.
        Assert.Contains(Shown(world), b => Model(b.Piece.name).gameObject.activeSelf);
        // After ten frames, every shown piece except the tool shows its still.
        host.Execute("frame 10");
        foreach (BuildUiPieceButton button in Shown(world))
        {
            // level_ground is the one tool in the grid: it keeps its icon and shows no model,
            // while every other piece hides its icon.
            bool tool = button.Piece.name == "level_ground";
            Assert.Equal(!tool, Model(button.Piece.name).gameObject.activeSelf);
            Assert.Equal(tool, button.m_icon.enabled);
        }
        // The special repair button keeps its icon.
        Assert.True(world.BuildUi.m_specialPieceButton.m_icon.enabled);
        Assert.Equal(Color.white, Model("wood_wall").color);
        // The iron fence's still is tinted grey and partly transparent, while the wood wall's is
        // drawn untinted.
        Assert.Equal(new Color(0.6f, 0.6f, 0.6f, 0.8f), Model("iron_fence").color);
        Texture still = Model("wood_wall").texture;
        host.Execute("close");
        host.Execute("open");
        // Reopening reuses the very same texture object from the cache instead of drawing a new
        // one.
        Assert.Same(still, Model("wood_wall").texture);
    }

    [Fact]
    public void J10_Pointing_at_a_piece_shows_its_tooltip_beside_the_cursor_or_cell()
    {
        using Host host = new Host(Folder());
        World world = host.World;
        host.Execute("open");
        // hover takes a 1-based index into the shown grid; the fourth piece is the iron fence.
        host.Execute("hover 4");
        Transform tooltip = Tooltip(world);
        Assert.True(tooltip.gameObject.activeSelf);
        Assert.Equal("Iron fence", Text(tooltip, "Info/Name"));
        Assert.Equal("Keeps the trolls out.", Text(tooltip, "Info/Description"));
        // While the tooltip shows, the game's own info panel is hidden by alpha 0.
        Assert.Equal(0f, InfoPanel(world).alpha);
        // In the 1920 x 1080 canvas, the position is the pointer minus the screen centre (960,
        // 540), then 24 right and 24 down.
        Near(ZInput.pointerPosition - new Vector2(960f, 540f) + new Vector2(24f, -24f), ((RectTransform)tooltip).anchoredPosition);

        // Without a mouse, the tooltip anchors to the hovered cell instead of to the pointer.
        host.Execute("mouse off");
        host.Execute("hover 5");
        Assert.Equal("Wood floor", Text(tooltip, "Info/Name"));
        Vector3[] cell = new Vector3[4];
        ((RectTransform)Button(world, "wood_floor").transform).GetWorldCorners(cell);
        // Corner 2 is the cell's top-right, and the tooltip sits 24 right of it and 24 below it.
        Near((Vector2)cell[2] - new Vector2(960f, 540f) + new Vector2(24f, -24f), ((RectTransform)tooltip).anchoredPosition);

        host.Execute("window Tooltip/Tooltip At Cursor=false");
        host.Execute("hover 6");
        // With Tooltip At Cursor off, no tooltip shows and the game's info panel is visible again.
        Assert.False(tooltip.gameObject.activeSelf);
        Assert.Equal(1f, InfoPanel(world).alpha);
    }

    [Fact]
    public void J11_The_tooltip_model_turns_30_degrees_a_second_redrawn_30_times()
    {
        using Host host = new Host(Folder());
        World world = host.World;
        host.Execute("open");
        host.Execute("frame 10");
        host.Execute("hover 1");
        Transform preview = Tooltip(world).Find("Preview");
        // The tooltip shows a rendered model (its texture exists) and hides its flat icon.
        Assert.True(preview.Find("Model").GetComponent<RawImage>().texture);
        Assert.False(preview.Find("Icon").gameObject.activeSelf);

        // Single requires the scene to hold exactly one camera: the one that renders the tooltip
        // model.
        Transform camera = Resources.FindObjectsOfTypeAll<Camera>().Single().transform;
        // Yaw in degrees around the up axis, taken from the camera's forward vector.
        double Yaw() => Math.Atan2(camera.forward.x, camera.forward.z) * 180.0 / Math.PI;
        double start = Yaw();
        int redraws = 0;
        // Sixty frames stand for one second here, so about 30 redraws and about 30 degrees of turn
        // are expected.
        for (int i = 0; i < 60; i++)
        {
            Vector3 before = camera.position;
            host.Execute("frame 1");
            // A redraw moves the camera, so a frame that leaves the camera's position unchanged is
            // not counted.
            redraws += camera.position == before ? 0 : 1;
        }
        Assert.InRange(redraws, 29, 31);
        // The yaw change is wrapped into -180..180 before its size is taken. From 350 to 20
        // degrees: (20 - 350 + 540) % 360 - 180 = 30.
        Assert.InRange(Math.Abs((Yaw() - start + 540.0) % 360.0 - 180.0), 28.0, 31.0);
    }

    [Fact]
    public void J12_The_open_menu_shows_the_build_cursor()
    {
        using Host host = new Host(Folder());
        host.Execute("open");
        // Opening swaps in the menu's own cursor texture, and closing sets the cursor texture back
        // to null.
        Assert.Equal("BetterBuildMenuCursor", Cursor.CurrentTexture.name);
        // The image is opaque from its top-left pixel.
        Assert.Equal(Vector2.zero, Cursor.CurrentHotspot);
        host.Execute("close");
        Assert.Null(Cursor.CurrentTexture);
    }

    [Fact]
    public void J13_Controller_navigation_runs_through_the_grid()
    {
        using Host host = new Host(Folder());
        World world = host.World;
        BuildUi ui = world.BuildUi;
        host.Execute("open");
        // The same narrow, two-column panel as J2, so the down neighbour is two buttons on.
        host.Execute("window Panel/Panel Extra Width=-600");
        host.Execute("window Panel/Panel Extra Height=-300");
        Selectable Of(Component c) => c.GetComponent<Selectable>();
        Navigation first = Of(Shown(world)[0]).navigation;
        Assert.Same(Of(Shown(world)[1]), first.selectOnRight);
        Assert.Same(Of(Shown(world)[2]), first.selectOnDown);
        Assert.Same(Of(ui.m_showAllTagsButton), first.selectOnLeft);
        // From the first cell, left leads to the All tag button and up leads to the repair button.
        Assert.Same(Of(ui.m_specialPieceButton), first.selectOnUp);

        // The selected piece, out of view, is scrolled to and selected.
        Assert.DoesNotContain("forge", Names(world));
        host.Execute("select forge");
        // Button looks only among the shown buttons, so this also proves forge got a pooled button
        // once it scrolled into view.
        Assert.Same(Button(world, "forge").gameObject, EventSystem.current.currentSelectedGameObject);

        // Without a mouse a tag click selects the first piece in view.
        host.Execute("mouse off");
        host.Execute("tag Walls");
        GameObject selected = EventSystem.current.currentSelectedGameObject;
        Assert.True(selected.activeInHierarchy);
        // The selected button is in view and holds a Walls piece.
        Assert.Equal(Piece.PieceCategory.Walls, selected.GetComponent<BuildUiPieceButton>().Piece.m_category);
        // With a tag chosen, left from the first cell now leads to that tag's button.
        Assert.Same(Of(ui.m_tagButtons[0]), Of(Shown(world)[0]).navigation.selectOnLeft);
        host.Execute("close");
        host.Execute("open");
        // On reopening, the selection starts on the All tag button rather than on a piece.
        Assert.Same(ui.m_showAllTagsButton.gameObject, EventSystem.current.currentSelectedGameObject);
    }

    [Fact]
    public void J14_Settings_changed_in_the_file_or_the_window_apply_to_the_open_menu()
    {
        using Host host = new Host(Folder());
        World world = host.World;
        host.Execute("open");
        // file edits the config file on disk while the menu is open, and the cell grows to 128 (64
        // x 200%) without reopening.
        host.Execute("file Grid/Grid Size=200");
        Assert.Equal(128f, Cell(world).x);
        host.Execute("window Panel/Panel Position X=40");
        Assert.Equal(40f, Window(world).anchoredPosition.x);
        // A window edit both moves the open panel and is written to the file.
        Assert.Contains("Panel Position X = 40\n", ConfigText(host));
    }

    [Fact]
    public void J15_A_language_change_reaches_captions_and_search_without_piling_handlers()
    {
        using Host host = new Host(Folder());
        World world = host.World;
        // OnLanguageChange is read by reflection as a non-public static field holding the event's
        // delegate.
        FieldInfo field = typeof(Localization).GetField(nameof(Localization.OnLanguageChange), BindingFlags.Static | BindingFlags.NonPublic);
        // Counts the subscribed handlers. This needs at least one subscriber, since a null field
        // would fail on GetInvocationList.
        int Handlers() => ((Delegate)field.GetValue(null)).GetInvocationList().Length;
        host.Execute("open");
        host.Execute("search wall");
        // The baseline is taken once the menu is open and one search has run, so only handlers
        // added afterwards change the count.
        int handlers = Handlers();
        host.Execute("language Pirate");
        host.Execute("search bulwark");
        // After the switch, the search matches wood_wall's name in the new language.
        Assert.Equal(new[] { "wood_wall" }, Names(world));
        Assert.Equal("Timber bulwark", Text(Button(world, "wood_wall").transform, "Caption"));
        host.Execute("search");
        host.Execute("search wall");
        // Searches after the language change must not add handlers to the event.
        Assert.Equal(handlers, Handlers());
    }

    [Fact]
    public void J16_The_mod_settings_window_edits_the_settings_and_stays_on_screen()
    {
        using Host host = new Host(Folder());
        host.Execute("settings");
        RectTransform window = (RectTransform)host.World.Canvas.transform.Find("ModSettings Window");
        // One row for each setting: 13, the entry count checked in J1.
        Assert.Equal(13, window.Cast<Transform>().Count(t => t.name.StartsWith("Row ")));
        host.Execute("row Grid/Grid Size=150");
        host.Execute("row Panel/Can Move Panel=false");
        Assert.Equal(150, MainConfig.gridSize.Value);
        Assert.False(MainConfig.canMovePanel.Value);
        // Edits made in the rows apply to the live values and are saved to the file.
        Assert.Contains("Can Move Panel = false\n", ConfigText(host));
        // Drags the window by its title far to the right.
        host.Execute("title 5000 0");
        // Half the screen plus half the 600 wide window, less the 80 kept on screen.
        Assert.Equal(960f + 300f - 80f, window.anchoredPosition.x);
    }

    [Fact]
    public void J17_Teardown_restores_the_game_and_removes_the_patches()
    {
        using Host host = new Host(Folder());
        World world = host.World;
        host.Execute("open");
        // The frames let the stills cache fill before teardown; the cache is checked just below.
        host.Execute("frame 5");
        host.Execute("hover 1");
        Assert.Equal(0f, InfoPanel(world).alpha);
        Assert.True(PieceModels.TryGetStill(world.Pieces["wood_wall"], out _));
        // The game destroys its menu with the pointer still on a piece.
        UnityEngine.Object.Destroy(world.BuildUi.gameObject);
        // Unity's Object.Destroy takes effect at the end of a frame, so one frame must run before
        // the cleanup can be checked.
        Engine.RunFrame();
        // Teardown shows the game's info panel again, clears the cursor, removes the tooltip and
        // empties the stills cache.
        Assert.Equal(1f, InfoPanel(world).alpha);
        Assert.Null(Cursor.CurrentTexture);
        Assert.Null(Tooltip(world));
        Assert.False(PieceModels.TryGetStill(world.Pieces["wood_wall"], out _));
        // The Harmony patches outlive the menu and are removed only when the host quits.
        Assert.True(Harmony.HasAnyPatches("CyvaNix.BetterBuildMenu"));
        host.Execute("quit");
        Assert.False(Harmony.HasAnyPatches("CyvaNix.BetterBuildMenu"));
    }
}

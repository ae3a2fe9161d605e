/*
 * Checks two layout parts on hand-built RectTransforms. The first is DragMove's clamp of a window
 * position against a 1920 x 1080 parent. The second is where OptionsRow puts its row under a tab
 * strip, and which rects it pushes down to make room. NewRect and Below build the rects. The
 * DragMove test needs no Host, while the OptionsRow test starts one for its canvas.
 */
using BetterBuildMenu.UI;
using CyvaNix.ModSettings;
using Example;
using UnityEngine;
using Xunit;
using static BetterBuildMenu.Tests.Support;

namespace BetterBuildMenu.Tests;

public class LayoutTests
{
    static RectTransform NewRect(string name, Transform parent, Vector2 size)
    {
        RectTransform rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rect.SetParent(parent, false);
        rect.sizeDelta = size;
        return rect;
    }

    // Anchored across the parent from the bottom up to top units below its top edge.
    static RectTransform Below(string name, Transform parent, float top)
    {
        RectTransform rect = NewRect(name, parent, Vector2.zero);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMax = new Vector2(0f, -top);
        return rect;
    }

    [Fact]
    public void DragMove_keeps_80_units_of_the_window_on_screen_and_its_top_below_the_edge()
    {
        RectTransform screen = NewRect("Screen", null, new Vector2(1920f, 1080f));
        RectTransform window = NewRect("Window", screen, new Vector2(600f, 460f));
        DragMove drag = window.gameObject.AddComponent<DragMove>();
        drag.Target = window;
        // For a centre-pivoted 600 x 460 window, x stops at 960 + 300 - 80 = 1180, keeping 80
        // units on screen. Going down, y stops at -540 - 230 + 80 = -690.
        Assert.Equal(new Vector2(1180f, -690f), drag.Clamp(new Vector2(5000f, -5000f)));
        // Going up, y stops at 540 - 230 = 310, which puts the window's top on the screen's top
        // edge.
        Assert.Equal(new Vector2(-1180f, 310f), drag.Clamp(new Vector2(-5000f, 5000f)));
        Assert.Equal(new Vector2(10f, 20f), drag.Clamp(new Vector2(10f, 20f)));
        // The screen rect has no parent, so it is destroyed by hand.
        Object.DestroyImmediate(screen.gameObject);
    }

    [Fact]
    public void OptionsRow_goes_below_the_tabs_and_moves_down_what_reaches_its_band()
    {
        using Host host = new Host(Folder());
        // A 1000 x 500 window, top edge at y 250, with a 40 high tab strip at its top.
        RectTransform window = NewRect("Window", host.World.Canvas.transform, new Vector2(1000f, 500f));
        RectTransform tabs = NewRect("Tabs", window, new Vector2(0f, 40f));
        tabs.anchorMin = Vector2.up;
        tabs.anchorMax = Vector2.one;
        tabs.pivot = new Vector2(0.5f, 1f);
        RectTransform list = Below("List", window, 40f);
        RectTransform group = Below("Group", window, 40f);
        RectTransform inGroup = Below("In group", group, 0f);
        RectTransform low = Below("Low", window, 120f);
        OptionsRow options = new OptionsRow(window, tabs, new[] { list, inGroup, low }, null);
        options.Place();

        // The row's top 4 + 4 below the strip's bottom (210): 202, 30 high.
        RectTransform row = (RectTransform)window.Find("BetterBuildMenu Options");
        Assert.Equal(-48f, row.anchoredPosition.y);
        Assert.Equal(30f, row.rect.height);
        // What reached above the band's bottom (172) now tops out there, through its outermost parent.
        Assert.Equal(-78f, list.offsetMax.y);
        Assert.Equal(-78f, group.offsetMax.y);
        // In group is moved through its parent Group, so its own offset stays 0.
        Assert.Equal(0f, inGroup.offsetMax.y);
        // Low's top is at 250 - 120 = 130, already below 172, so it is left alone.
        Assert.Equal(-120f, low.offsetMax.y);
    }
}

/*
 * Exercises PooledGridView on a scroll rect built only from bare RectTransforms. The constructor
 * nests the viewport in the scroll and the content in the viewport, then sets up the grid. Its
 * item factory counts the items made and its render callback records each index bound, and it
 * gives the grid 100 items. Each test then moves the content or calls the grid and reads
 * positions, bindings and the content offset. Dispose destroys the whole tree.
 */
using System;
using System.Collections.Generic;
using BetterBuildMenu.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static BetterBuildMenu.Tests.Support;

namespace BetterBuildMenu.Tests;

// A PooledGridView over a 300 x 400 scroll rect with the default 64 cells, 4 spacing and 4 padding:
// 4 columns, and 8 rows in view plus 2, so 40 pooled items.
public sealed class GridTests : IDisposable
{
    readonly RectTransform scroll = NewRect("Scroll", null);
    readonly RectTransform content;
    readonly PooledGridView grid;
    readonly List<int> rendered = new List<int>();
    /// <summary>
    /// Counts calls to the item factory, so the tests can show the pool stays at 40 and scrolling
    /// makes no new items.
    /// </summary>
    int made;

    public GridTests()
    {
        scroll.sizeDelta = new Vector2(300f, 400f);
        RectTransform viewport = NewRect("Viewport", scroll);
        viewport.anchorMin = Vector2.zero;
        viewport.anchorMax = Vector2.one;
        // Stretched anchors with a zero sizeDelta make the viewport exactly the scroll's 300 x
        // 400, so the view height the grid scrolls against is 400.
        viewport.sizeDelta = Vector2.zero;
        content = NewRect("Content", viewport);
        ScrollRect scrollRect = scroll.gameObject.AddComponent<ScrollRect>();
        scrollRect.viewport = viewport;
        scrollRect.content = content;
        grid = new PooledGridView(scrollRect);
        grid.Setup(parent =>
        {
            made++;
            RectTransform item = NewRect("Item", parent);
            item.gameObject.AddComponent<Button>();
            return item;
        }, (index, item) => rendered.Add(index));
        grid.SetTotalItems(100);
    }

    public void Dispose() => UnityEngine.Object.DestroyImmediate(scroll.gameObject);

    static RectTransform NewRect(string name, Transform parent)
    {
        RectTransform rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        // Passing false skips keeping the world pose, so the new rect starts from its default
        // local values under the parent.
        rect.SetParent(parent, false);
        return rect;
    }

    /// <summary>
    /// An index counts as shown while the grid has a pooled item bound to it.
    /// </summary>
    bool Shows(int index) => grid.TryGetGridItem(index, out _);

    [Fact]
    public void Columns_and_pool_follow_the_viewport()
    {
        Assert.Equal(40, made);
        // Index 5 is row 1, column 1.
        Assert.True(grid.TryGetGridItem(5, out GameObject item));
        // 104 is 4 padding plus one 68 step (64 cell + 4 spacing) plus 32, half a cell; y is the
        // same distance downward.
        Near(new Vector2(104f, -104f), ((RectTransform)item.transform).anchoredPosition);
        Assert.True(Shows(39));
        // At the start items 0 to 39 fill the pool of 40, so index 40 has no item.
        Assert.False(Shows(40));
    }

    [Fact]
    public void The_visible_range_is_the_rows_in_view_plus_one_each_side()
    {
        rendered.Clear();
        content.anchoredPosition = new Vector2(0f, 150f);
        grid.Refresh();
        // (150 - 4) / 68 gives row 2; row 1 is kept above it, rows through 10 below.
        Assert.Equal(8, grid.FirstVisibleIndex);
        Assert.False(Shows(3));
        Assert.True(Shows(4) && Shows(43));
        Assert.False(Shows(44));
        // Only row 10 (40 to 43) is newly bound; items 4 to 39 keep the binding they had, and the
        // freed row 0 is reused.
        Assert.Equal(new[] { 40, 41, 42, 43 }, rendered);
        Assert.Equal(40, made);
    }

    [Fact]
    public void Scrolling_to_an_item_moves_the_least_and_a_shrinking_list_pulls_back()
    {
        grid.ScrollPadding = 10f;
        // Row 5 ends at 408: 408 + 10 margin + 4 padding - 400.
        grid.ScrollToItem(20);
        Assert.Equal(22f, content.anchoredPosition.y);
        grid.ScrollToItem(21);
        // Item 21 sits in row 5, which is already fully in view, so the content does not move.
        Assert.Equal(22f, content.anchoredPosition.y);
        grid.ScrollToItem(0);
        // Row 0 lies above the view, so the content goes back to the top at 0.
        Assert.Equal(0f, content.anchoredPosition.y);

        grid.ScrollToItem(99);
        // 13 rows are 4 + 4 + 13 * 64 + 12 * 4 = 888 high, so at most 488 down.
        grid.SetTotalItems(50);
        Assert.Equal(488f, content.anchoredPosition.y);
    }
}

namespace BetterBuildMenu.UI;

/// <summary>
/// A scrolled list of grid items moved around by a small pool of RectTransforms instead of being
/// instantiated: Setup defines the pooled item and its render callback, SetTotalItems the
/// number of logical items, and Refresh reapplies the callback to the visible window.
/// </summary>
internal sealed class PooledGridView {
    /// <summary>
    /// Index of the first item in the first row the viewport overlaps, set on every visible-range
    /// pass. It is clamped to totalItems - 1, and to 0 when the grid is empty.
    /// </summary>
    public int FirstVisibleIndex { get; private set; }

    /// <summary>
    /// Navigation given to the items at the left, right and top edges of the grid, leading out of it.
    /// </summary>
    public UnityEngine.UI.Navigation EdgeNavigation { get; set; }

    /// <summary>
    /// The margin kept between an item scrolled into view and the edges of the viewport.
    /// </summary>
    public float ScrollPadding { get; set; }

    public UnityEngine.Vector2 ItemSize {
        get => itemSize;
    }

    /// <summary>
    /// Distance from one cell's origin to the next. The defaults give 64 + 4 = 68 on each axis.
    /// </summary>
    public UnityEngine.Vector2 StepSize {
        get => itemSize + itemSpacing;
    }

    private readonly UnityEngine.RectTransform rect;
    private readonly UnityEngine.RectTransform viewport;
    private readonly UnityEngine.RectTransform content;
    private readonly UnityEngine.UI.ScrollRect scrollRect;
    /// <summary>
    /// These defaults apply only when the content carries no GridLayoutGroup to copy from.
    /// </summary>
    private UnityEngine.Vector2 itemSize = new(64, 64);
    private UnityEngine.Vector2 itemSpacing = new(4, 4);
    private UnityEngine.RectOffset padding = new(4, 4, 4, 4);
    private System.Func<UnityEngine.Transform, UnityEngine.RectTransform> itemFactory;
    private System.Action<int, UnityEngine.GameObject> onItemRender;
    /// <summary>
    /// Logical item i always lives in slot i % items.Length, so a slot is found without searching.
    /// </summary>
    private PooledItem[] items = new PooledItem[0];
    private int columns = 1;
    private int totalRows;
    private int maxVisibleRows;
    private int totalItems;
    private float totalHeight;

    private sealed class PooledItem {
        /// <summary>
        /// -1 matches no logical index, so OnScroll renders the slot afresh.
        /// </summary>
        public int Index = -1;
        public UnityEngine.RectTransform Rect;
        public UnityEngine.UI.Selectable Selectable;

        public void SetActive(bool active) {
            if (Rect.gameObject.activeSelf != active) {
                Rect.gameObject.SetActive(active);
            }
        }
    }

    public PooledGridView(UnityEngine.UI.ScrollRect scrollRect) {
        this.scrollRect = scrollRect;
        rect = scrollRect.GetComponent<UnityEngine.RectTransform>();
        viewport = scrollRect.viewport;
        content = scrollRect.content;

        // Adopt the geometry the content's own GridLayoutGroup declares - cell size, spacing and
        // padding - then position the items directly instead of through the layout group.
        if (content.TryGetComponent(out UnityEngine.UI.GridLayoutGroup gridLayout)) {
            itemSize = gridLayout.cellSize;
            itemSpacing = gridLayout.spacing;
            padding = gridLayout.padding;
            // Left enabled, the layout group would reposition the pooled children by sibling order
            // and override the anchoredPosition set in OnScroll.
            gridLayout.enabled = false;
        }
        if (content.TryGetComponent(out UnityEngine.UI.ContentSizeFitter fitter)) {
            // The fitter would size the content from its few pooled children. RefreshTotalHeight
            // sizes it from totalItems instead.
            fitter.enabled = false;
        }

        // Anchor the content to the top of the scroll window.
        UIHelpers.SetAnchors(content, UnityEngine.Vector2.up, UnityEngine.Vector2.one, UnityEngine.Vector2.up);
        scrollRect.onValueChanged.AddListener(OnScroll);
    }

    /// <summary>
    /// Sets the pooled item and its render callback, which fills one pooled GameObject with the
    /// logical item at the given index.
    /// </summary>
    public void Setup(
            System.Func<UnityEngine.Transform, UnityEngine.RectTransform> itemFactory,
            System.Action<int, UnityEngine.GameObject> onItemRender) {
        this.itemFactory = itemFactory;
        this.onItemRender = onItemRender;
        UpdatePoolSize();
    }

    /// <summary>
    /// Recalculates the columns and pool size for the current scroll window. Call it once
    /// laid out (so the window has its proper size) and again whenever the window resizes.
    /// </summary>
    public void UpdatePoolSize() {
        // Before Setup there is no factory to build items with, so an early call does nothing.
        if (itemFactory == null) {
            return;
        }

        UnityEngine.Vector2 step = StepSize;
        // The last column has no trailing spacing, so one spacing is added back before dividing. A
        // 300 wide area gives (300 + 4) / 68 = 4.47, so 4 columns (4*64 + 3*4 = 268). The result
        // is at least 1 even when an item is wider than the viewport.
        columns = UnityEngine.Mathf.Max(1, UnityEngine.Mathf.FloorToInt((GetAvailableWidth() + itemSpacing.x) / step.x));
        // Two extra steps cover rows cut off at the top and bottom. A 400 high viewport with 4 + 4
        // padding gives (392 + 136) / 68 = 7.76, rounded up to 8.
        maxVisibleRows = UnityEngine.Mathf.CeilToInt((GetViewportHeight() - padding.top - padding.bottom + step.y * 2) / step.y);
        // The pool must hold every index GetVisibleRange can return, which is at most
        // maxVisibleRows + 2 rows. Consecutive indices then never share a slot. With 8 rows and 4
        // columns that is 40 items.
        EnsurePoolCapacity((maxVisibleRows + 2) * columns);
        RefreshTotalHeight();
        // A change of columns moves every item, so all slots are re-rendered.
        Invalidate();
        Refresh();
    }

    /// <summary>
    /// Changes the size every item is laid out at, repacking as many columns as fit.
    /// </summary>
    public void SetItemSize(UnityEngine.Vector2 size) {
        if (size == itemSize) {
            return;
        }
        itemSize = size;
        // Existing items are resized here; new ones take itemSize in EnsurePoolCapacity.
        foreach (PooledItem item in items) {
            item.Rect.sizeDelta = size;
        }
        UpdatePoolSize();
    }

    private float GetAvailableWidth() {
        float width = viewport.rect.width;
        // The viewport can report zero width before its first layout, so the scroll rect's own
        // rect stands in.
        if (width <= 0) {
            width = rect.rect.width;
        }
        return width - padding.left - padding.right;
    }

    private float GetViewportHeight() {
        float height = viewport.rect.height;
        if (height <= 0) {
            height = rect.rect.height;
        }
        return height;
    }

    /// <summary>
    /// The pool only grows. Surplus items hold Index -1 after an invalidate, so OnScroll keeps them
    /// hidden.
    /// </summary>
    private void EnsurePoolCapacity(int size) {
        if (items.Length >= size) {
            return;
        }
        int currentLength = items.Length;
        System.Array.Resize(ref items, size);
        for (int index = currentLength; index < size; index++) {
            UnityEngine.RectTransform item = itemFactory(content);
            // Anchored at the content's top left with a centred pivot, so GetItemPosition gives
            // cell centres.
            UIHelpers.SetAnchors(
                item,
                UnityEngine.Vector2.up,
                UnityEngine.Vector2.up,
                new UnityEngine.Vector2(0.5f, 0.5f));
            item.sizeDelta = itemSize;
            items[index] = new PooledItem {
                Rect = item,
                Selectable = item.GetComponent<UnityEngine.UI.Selectable>()
            };
        }
    }

    private void RefreshTotalHeight() {
        // 10 items in 4 columns take 3 rows, for a height of 4 + 4 + 3*64 + 2*4 = 208. An empty
        // grid leaves only the padding, and the Max stops the spacing term going negative.
        totalRows = UnityEngine.Mathf.CeilToInt((float) totalItems / columns);
        totalHeight = padding.top
            + padding.bottom
            + totalRows * itemSize.y
            + UnityEngine.Mathf.Max(0, totalRows - 1) * itemSpacing.y;
        content.SetSizeWithCurrentAnchors(UnityEngine.RectTransform.Axis.Vertical, UnityEngine.Mathf.Max(0, totalHeight));

        // Keep the scroll position valid when the content shrinks out from under it.
        float maxScroll = UnityEngine.Mathf.Max(0, totalHeight - GetViewportHeight());
        // With the content anchored at the top, a positive y means scrolled down.
        UnityEngine.Vector2 position = content.anchoredPosition;
        if (position.y > maxScroll) {
            position.y = maxScroll;
            content.anchoredPosition = position;
        }
    }

    /// <summary>
    /// Marks every pooled item as needing a render callback on the next refresh, for when the
    /// rendered content changes without the items scrolling - for example a filter change.
    /// </summary>
    public void Invalidate() {
        foreach (PooledItem item in items) {
            item.Index = -1;
        }
    }

    public void SetTotalItems(int count) {
        totalItems = count;
        RefreshTotalHeight();
        Invalidate();
        Refresh();
    }

    /// <summary>
    /// Re-applies the render callback to the currently visible portion of the content.
    /// </summary>
    public void Refresh() => OnScroll(UnityEngine.Vector2.zero);

    /// <summary>
    /// Index 5 in 4 columns is row 1, column 1: x = 4 + 68 + 32 = 104, y = -104.
    /// </summary>
    private UnityEngine.Vector2 GetItemPosition(int index) {
        UnityEngine.Vector2 step = StepSize;
        int row = index / columns;
        int column = index % columns;

        return new UnityEngine.Vector2(
            padding.left + column * step.x + itemSize.x / 2,
            -(padding.top + row * step.y + itemSize.y / 2));
    }

    private void OnScroll(UnityEngine.Vector2 value) {
        // A zero step would divide by zero in GetVisibleRange.
        if (items.Length == 0 || StepSize.y <= 0 || columns <= 0) {
            return;
        }

        GetVisibleRange(out int start, out int end);

        for (int i = start; i < end; i++) {
            PooledItem item = items[i % items.Length];
            // A slot is re-rendered only when it moves to a different logical item. Small scrolls
            // within the same rows skip the callback.
            if (item.Index != i) {
                item.Index = i;
                item.Rect.anchoredPosition = GetItemPosition(i);
                onItemRender(i, item.Rect.gameObject);
            }
            item.SetActive(true);
        }

        // Hide anything the move takes out of the visible window.
        foreach (PooledItem item in items) {
            // Slots invalidated or left behind by the move fall outside the range and are hidden.
            if (item.Index < start || item.Index >= end) {
                item.SetActive(false);
            }
        }

        UpdateItemNavigation(start, end);
    }

    /// <summary>
    /// The logical items the viewport overlaps, grown by a row at each end so an item
    /// crossing the edge stays pooled rather than flickering in.
    /// </summary>
    private void GetVisibleRange(out int start, out int end) {
        // A scroll of 150 gives (150 - 4) / 68 = 2.14, so row 2 (first index 8 in 4 columns).
        int firstRow = UnityEngine.Mathf.Max(0, UnityEngine.Mathf.FloorToInt((content.anchoredPosition.y - padding.top) / StepSize.y));
        FirstVisibleIndex = UnityEngine.Mathf.Min(firstRow * columns, UnityEngine.Mathf.Max(0, totalItems - 1));

        // The range runs one row before firstRow and maxVisibleRows + 2 rows in all, capped at the
        // last item. This is exactly the row count the pool was sized for.
        int firstRowWithPad = UnityEngine.Mathf.Max(0, firstRow - 1);
        int lastRowExclusive = UnityEngine.Mathf.Min(firstRowWithPad + maxVisibleRows + 2, totalRows);
        start = firstRowWithPad * columns;
        end = UnityEngine.Mathf.Min(lastRowExclusive * columns, totalItems);
    }

    /// <summary>
    /// Only valid for an index inside the current visible range.
    /// </summary>
    private UnityEngine.UI.Selectable GetSelectable(int index) => items[index % items.Length].Selectable;

    /// <summary>
    /// Navigation is set explicitly between the items of the visible window, in their logical
    /// grid order rather than the order of the pool.
    /// </summary>
    private void UpdateItemNavigation(int start, int end) {
        if (columns <= 0 || totalItems <= 0) {
            return;
        }

        for (int i = start; i < end; i++) {
            UnityEngine.UI.Selectable selectable = items[i % items.Length].Selectable;
            if (!selectable) {
                continue;
            }

            int column = i % columns;
            int row = i / columns;

            UnityEngine.UI.Navigation navigation = selectable.navigation;
            navigation.mode = UnityEngine.UI.Navigation.Mode.Explicit;
            // The range always starts on a row boundary, so a lost left neighbour only happens at
            // column 0. Column 0 leaves the grid through EdgeNavigation, and so does the last
            // column (or last item) on the right.
            navigation.selectOnLeft = column > 0 && i - 1 >= start ? GetSelectable(i - 1) : EdgeNavigation.selectOnLeft;
            navigation.selectOnRight = column < columns - 1 && i + 1 < end ? GetSelectable(i + 1) : EdgeNavigation.selectOnRight;
            // Only row 0 leads up out of the grid. A row that merely tops the rendered window gets
            // no up link. There is no edge link downward.
            navigation.selectOnUp = row > 0 && i - columns >= start ? GetSelectable(i - columns) : (row == 0 ? EdgeNavigation.selectOnUp : null);
            navigation.selectOnDown = i + columns < end ? GetSelectable(i + columns) : null;
            selectable.navigation = navigation;
        }
    }

    /// <summary>
    /// Re-derives the visible window's navigation links without rendering anything.
    /// </summary>
    public void UpdateNavigation() {
        if (items.Length == 0 || StepSize.y <= 0 || columns <= 0) {
            return;
        }

        GetVisibleRange(out int start, out int end);
        UpdateItemNavigation(start, end);
    }

    /// <summary>
    /// The pooled GameObject currently showing <paramref name="index"/>, if that item is
    /// in the visible window.
    /// </summary>
    public bool TryGetGridItem(int index, out UnityEngine.GameObject gameObject) {
        if (index >= 0 && index < totalItems && items.Length > 0) {
            PooledItem item = items[index % items.Length];
            // The slot may be showing a different index, or may be hidden.
            if (item.Index == index && item.Rect.gameObject.activeSelf) {
                gameObject = item.Rect.gameObject;
                return true;
            }
        }
        gameObject = null;
        return false;
    }

    /// <summary>
    /// The item at the top of the currently rendered window, for directing controller focus at
    /// the grid: the first visible one, else the first item.
    /// </summary>
    public bool TryGetFirstVisibleItem(out UnityEngine.GameObject gameObject) {
        // Falls back to item 0. An empty grid yields false.
        return TryGetGridItem(FirstVisibleIndex, out gameObject) || TryGetGridItem(0, out gameObject);
    }

    /// <summary>
    /// Scrolls the minimum needed for the given logical item to sit fully within the
    /// viewport. Does nothing for an item already showing in full.
    /// </summary>
    public void ScrollToItem(int index) {
        if (columns <= 0 || index < 0 || index >= totalItems) {
            return;
        }

        UnityEngine.Vector2 step = StepSize;
        int row = index / columns;
        float itemTop = padding.top + row * step.y;
        float itemBottom = itemTop + itemSize.y;
        float viewportHeight = GetViewportHeight();

        // The margin is kept above and below the item, clamped so a viewport too short to hold it
        // still shows the item whole.
        float margin = UnityEngine.Mathf.Clamp(ScrollPadding, 0, UnityEngine.Mathf.Max(0, (viewportHeight - itemSize.y) / 2));

        UnityEngine.Vector2 position = content.anchoredPosition;
        float scroll = position.y;
        if (itemTop < scroll + margin) {
            // This equals itemTop - padding.top - margin, so the top padding shows above the item
            // too. Row 0 goes negative and is clamped to 0 below.
            scroll = row * step.y - margin;
        } else if (itemBottom > scroll + viewportHeight - margin) {
            // Row 5 (top 344, bottom 408) with a 400 viewport, margin 10 and scroll 0 gives 408 +
            // 10 + 4 - 400 = 22.
            scroll = itemBottom + margin + padding.bottom - viewportHeight;
        }
        scroll = UnityEngine.Mathf.Clamp(scroll, 0, UnityEngine.Mathf.Max(0, totalHeight - viewportHeight));
        // Approximately avoids a refresh over float noise. Refresh renders the new window at once.
        if (!UnityEngine.Mathf.Approximately(scroll, position.y)) {
            position.y = scroll;
            content.anchoredPosition = position;
            Refresh();
        }
    }
}

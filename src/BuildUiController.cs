/*
 * Rebuilds the game's build menu panel. SetupBuildUi finds the selection window, adds drag and
 * resize handles, widens the tag list, puts a pooled grid in place of the piece list, and creates
 * a tooltip and an options row. Config values set the panel's position, size, cell size and
 * captions: ApplyConfig pushes them to the components, and the end of a drag or resize writes them
 * back and saves. LoadPieces fills PieceSearchFilter's current list, the search turns it into the
 * filtered list, and the grid renders each button by its index in that list. The static fields
 * hold one menu's state, which DestroyBuildUi clears, while Update runs every frame through
 * BuildUiUpdater to place the options row, follow the tooltip and build models.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using BepInEx.Configuration;
using BetterBuildMenu.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BetterBuildMenu;

static class BuildUiController
{
    static BuildUi s_buildUi;
    static RectTransform s_selectionWindow;
    static PanelDragger s_dragger;
    static PanelResizer s_resizer;
    static PooledGridView s_gridView;
    /// <summary>
    /// Cell size the grid reports at setup, kept as the 100 percent base that the gridSize option
    /// scales.
    /// </summary>
    static Vector2 s_iconCellSize;
    /// <summary>
    /// Current scaled icon square; cells created later by the pool are attached at this size.
    /// </summary>
    static Vector2 s_squareSize;
    static OptionsRow s_optionsRow;
    static TMP_Text s_fontTemplate;
    static PieceTooltip s_tooltip;
    /// <summary>
    /// Canvas group on the game's selected-piece info panel, so that panel can be faded out while
    /// the tooltip is open.
    /// </summary>
    static CanvasGroup s_gameInfoPanel;

    const float TagListWidth = 250f;

    /// <summary>
    /// Cells of the pooled piece buttons whose models are made over several frames.
    /// </summary>
    static readonly List<PieceCell> s_cells = [];

    /// <summary>
    /// Pieces loaded for the current tab and tag, before search; LoadPieces fills it.
    /// </summary>
    static List<Piece> CurrentPieces => PieceSearchFilter.CurrentPieces;

    /// <summary>
    /// Search result of CurrentPieces; grid indices map directly into this list.
    /// </summary>
    static List<Piece> FilteredPieces => PieceSearchFilter.FilteredPieces;

    /// <summary>
    /// Bounds how much work each frame's model pass may do.
    /// </summary>
    static readonly Stopwatch s_modelClock = new();

    /// <summary>
    /// Milliseconds after which a frame's model pass yields to the next frame.
    /// </summary>
    const double ModelBudgetMs = 2;

    /// <summary>
    /// Scratch list reused by ShowTagCount for every tag button, emptied before and after each use.
    /// </summary>
    static readonly List<Piece> s_tagPieces = [];

    /// <summary>
    /// Order matters: the window and font template are looked up first because the resizer, cells,
    /// tooltip and options row use them. ApplyConfig runs last because it uses the dragger,
    /// resizer, options row and grid without null checks.
    /// </summary>
    public static void SetupBuildUi(BuildUi buildUi)
    {
        s_buildUi = buildUi;
        s_selectionWindow = (RectTransform)buildUi.transform.Find("bar/SelectionWindow");
        s_fontTemplate = buildUi.m_showAllTagsButton.GetComponentInChildren<TMP_Text>(true);

        SetupWindowInteractions(s_selectionWindow);
        SetupTagListLayout(buildUi.m_tagListContainer);
        SetupTagListWidth(buildUi);
        SetupPieceGridView(buildUi.m_pieceScrollRect);
        SetupTooltip(buildUi);

        s_optionsRow = new OptionsRow(s_selectionWindow, buildUi.m_tabContainer, [buildUi.m_tagListContainer, buildUi.m_pieceView], s_fontTemplate);
        // The updater is added only once, so setting up the same object again gives no second
        // per-frame Update.
        if (!buildUi.TryGetComponent<BuildUiUpdater>(out _))
            buildUi.gameObject.AddComponent<BuildUiUpdater>();
        PieceSearchFilter.Initialize();
        ApplyConfig();
    }

    #region Setup

    /// <summary>
    /// Existing components are reused, and listeners are attached only when a component is newly
    /// added, so running setup again registers no duplicate save callbacks.
    /// </summary>
    static void SetupWindowInteractions(RectTransform selectionWindow)
    {
        if (!selectionWindow.TryGetComponent(out s_dragger))
        {
            s_dragger = selectionWindow.gameObject.AddComponent<PanelDragger>();
            s_dragger.OnPanelDragEnd.AddListener(OnPanelDragEnd);
        }

        s_resizer = selectionWindow.GetComponentInChildren<PanelResizer>();
        if (!s_resizer)
        {
            s_resizer = UIHelpers.CreateResizer(selectionWindow).AddComponent<PanelResizer>();
            s_resizer.SetTarget(selectionWindow);
            s_resizer.OnPanelResizeEnd.AddListener(OnPanelResizeEnd);
        }
    }

    /// <summary>Pins the tag list to the panel's left edge.</summary>
    static void SetupTagListLayout(RectTransform tagListContainer)
    {
        UIHelpers.SetAnchors(tagListContainer, Vector2.zero, Vector2.up, Vector2.zero);
        tagListContainer.anchoredPosition = Vector2.zero;
        RectTransform tagLayout = (RectTransform)tagListContainer.Find("LayoutGroup");
        UIHelpers.SetAnchors(tagLayout, Vector2.up, Vector2.up, Vector2.up);
        // Position is zeroed after re-anchoring so the layout group sits exactly on its new
        // anchor.
        tagLayout.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// Widens the tag list so long tag names stay readable.
    /// </summary>
    static void SetupTagListWidth(BuildUi buildUi)
    {
        RectTransform container = buildUi.m_tagListContainer;
        // The open offset grows by the same amount as the width, so the piece view still starts
        // where the tag list ends; a 200 wide list adds 50 to m_tagListOpenOffset. After the first
        // call the width already matches, so a second call leaves the offset alone.
        if (!Mathf.Approximately(container.sizeDelta.x, TagListWidth))
        {
            buildUi.m_tagListOpenOffset += TagListWidth - container.sizeDelta.x;
            container.sizeDelta = new Vector2(TagListWidth, container.sizeDelta.y);
            buildUi.m_pieceView.offsetMin = new Vector2(buildUi.m_tagListOpenOffset, buildUi.m_pieceView.offsetMin.y);
        }
        // Letting the layout group control and expand child width makes the tag buttons fill the
        // widened list.
        if (buildUi.m_tagListScrollContent.TryGetComponent(out VerticalLayoutGroup layout))
        {
            layout.childControlWidth = true;
            layout.childForceExpandWidth = true;
        }
    }

    static void SetupPieceGridView(ScrollRect scrollRect)
    {
        s_gridView = new PooledGridView(scrollRect);
        s_iconCellSize = s_gridView.ItemSize;
        s_squareSize = s_iconCellSize;
        s_gridView.Setup(CreatePieceButton, RenderPieceButton);
        // Scroll padding is one row step here and is reset the same way whenever ApplyConfig
        // changes the item size.
        s_gridView.ScrollPadding = s_gridView.StepSize.y;
    }

    /// <summary>
    /// Factory the pool calls for each new button. Every cell it creates is recorded in s_cells, so
    /// ApplyConfig can resize it and MakeGridModels can give it a model.
    /// </summary>
    static RectTransform CreatePieceButton(Transform parent)
    {
        GameObject button = UnityEngine.Object.Instantiate(s_buildUi.m_pieceButtonPrefab, parent);
        RectTransform rect = button.GetComponent<RectTransform>();
        s_cells.Add(PieceCell.Attach(rect, s_squareSize, s_fontTemplate));
        return rect;
    }

    /// <summary>
    /// Render callback that binds a pooled button to the filtered piece at its index; an index
    /// outside FilteredPieces leaves the button unchanged.
    /// </summary>
    static void RenderPieceButton(int index, GameObject item)
    {
        if (index < 0 || index >= FilteredPieces.Count)
            return;
        item.GetComponent<BuildUiPieceButton>().Setup(FilteredPieces[index], s_buildUi);
        item.GetComponent<PieceCell>().Render();
    }

    static void SetupTooltip(BuildUi buildUi)
    {
        Image frame = s_selectionWindow.GetComponent<Image>();
        // The tooltip reuses the window frame's sprite when the window has an Image, otherwise it
        // gets null.
        s_tooltip = new PieceTooltip(buildUi.GetComponentInParent<Canvas>(), frame ? frame.sprite : null, s_fontTemplate);
        // Without a Hud instance no info panel is found, and ShowGameInfoPanel then does nothing.
        // A CanvasGroup is added when missing so the panel can be hidden by alpha instead of being
        // deactivated.
        Transform info = Hud.instance ? Hud.instance.m_buildHud.transform.Find("SelectedInfo") : null;
        if (info && !info.TryGetComponent(out s_gameInfoPanel))
            s_gameInfoPanel = info.gameObject.AddComponent<CanvasGroup>();
    }
    #endregion

    #region Window

    static void OnPanelDragEnd(Vector2 position)
    {
        // The dragged position is saved at once so the next session opens the panel in the same
        // place.
        MainConfig.panelPositionX.Value = position.x;
        MainConfig.panelPositionY.Value = position.y;
        BetterBuildMenuPlugin.ConfigFile.Save();
    }

    /// <summary>
    /// The resize is stored as extra width and height and saved, then the layout is refreshed so
    /// the pool and selection follow the new size.
    /// </summary>
    static void OnPanelResizeEnd(Vector2 sizeDelta)
    {
        MainConfig.panelExtraWidth.Value = sizeDelta.x;
        MainConfig.panelExtraHeight.Value = sizeDelta.y;
        BetterBuildMenuPlugin.ConfigFile.Save();
        RefreshLayout();
    }

    /// <summary>
    /// The info panel is restored and the cursor hidden before all references are dropped, so
    /// nothing stays hidden once the menu is gone. Update uses s_optionsRow without a check, so it
    /// expects SetupBuildUi to have run again.
    /// </summary>
    public static void DestroyBuildUi()
    {
        PieceSearchFilter.Destroy();
        s_tooltip?.Destroy();
        ShowGameInfoPanel(true);
        BuildCursor.Hide();

        PieceModels.Clear();
        s_cells.Clear();
        s_optionsRow = null;
        s_tooltip = null;
        s_gameInfoPanel = null;
        s_fontTemplate = null;
        s_buildUi = null;
        s_selectionWindow = null;
        s_dragger = null;
        s_resizer = null;
        s_gridView = null;
    }

    public static void ApplyConfig()
    {
        // The search reset runs even with no window; everything after it returns early until setup
        // has found the window.
        PieceSearchFilter.ResetSearch();

        if (!s_selectionWindow)
            return;

        s_selectionWindow.sizeDelta = new Vector2(MainConfig.panelExtraWidth.Value, MainConfig.panelExtraHeight.Value);
        s_selectionWindow.anchoredPosition = new Vector2(MainConfig.panelPositionX.Value, MainConfig.panelPositionY.Value);

        s_dragger.enabled = MainConfig.canMovePanel.Value;
        s_resizer.gameObject.SetActive(MainConfig.canResizePanel.Value);

        s_optionsRow.Refresh();

        // gridSize is a percentage of the base cell, so a 64 unit cell at gridSize 150 becomes 96.
        s_squareSize = new Vector2(
            Mathf.Round(s_iconCellSize.x * MainConfig.gridSize.Value / 100f),
            Mathf.Round(s_iconCellSize.y * MainConfig.gridSize.Value / 100f));
        foreach (PieceCell cell in s_cells)
            cell.SetSquareSize(s_squareSize);
        // Captions add 28 units below the square, so a 96 square makes a 124 tall item when
        // captions are on.
        s_gridView.SetItemSize(s_squareSize + new Vector2(0, MainConfig.showCaptions.Value ? 28f : 0));
        s_gridView.ScrollPadding = s_gridView.StepSize.y;
        s_gridView.Invalidate();
        s_gridView.Refresh();
        // An open tooltip is rebuilt from the hovered button after the cells change.
        if (s_tooltip?.Piece)
            OnHoverPiece(s_buildUi);

        // Search and layout run only while the window is visible; ShowBuildUi calls ApplyConfig
        // again when the menu opens.
        if (s_selectionWindow.gameObject.activeInHierarchy)
        {
            ApplySearch(GetSearchTerm(s_buildUi));
            RefreshLayout();
        }
    }

    /// <summary>
    /// The canvas update comes first so the pool size uses the current rect. Navigation is then
    /// rebuilt and the player's current build piece reselected.
    /// </summary>
    static void RefreshLayout()
    {
        Canvas.ForceUpdateCanvases();
        s_gridView.UpdatePoolSize();
        s_buildUi.ConfigureButtonNavigation();
        if (Player.m_localPlayer)
        {
            Player.m_localPlayer.GetBuildSelection(out Piece selectedPiece, out _, out _, out _, out _);
            UpdatePieceSelection(s_buildUi, selectedPiece);
        }
    }

    static void ShowGameInfoPanel(bool show)
    {
        if (s_gameInfoPanel)
            s_gameInfoPanel.alpha = show ? 1 : 0;
    }
    #endregion

    #region Pieces

    public static void ShowBuildUi()
    {
        if (!s_selectionWindow)
            return;

        // Config is reapplied on every open, so options changed while the menu was closed take
        // effect.
        ApplyConfig();
        s_gridView.UpdatePoolSize();
        s_gridView.Refresh();
        BuildCursor.Show();
    }

    /// <summary>
    /// Called from the updater's OnDisable; it brings back the info panel the tooltip may have
    /// hidden.
    /// </summary>
    public static void HideBuildUi()
    {
        s_tooltip?.Hide();
        ShowGameInfoPanel(true);
        BuildCursor.Hide();
    }

    /// <summary>
    /// Runs when the tab, tag or tool changes. It reloads the pieces and shows the special row only
    /// if a repair or remove piece was loaded. It then resets the filter's term and reruns the
    /// search with the field's current text.
    /// </summary>
    public static void UpdatePieceButtons(BuildUi buildUi)
    {
        buildUi.m_availablePieceCount = buildUi.m_currentBuildTool.m_availablePieces.Count;
        IPieceList currentPieceList = buildUi.m_pieceLists[buildUi.m_currentPieceList];
        bool hasSpecialPieces = LoadPieces(buildUi, currentPieceList);
        buildUi.m_specialButtonsContainer.gameObject.SetActive(hasSpecialPieces);

        PieceSearchFilter.ResetSearchTerm();
        ApplySearch(GetSearchTerm(buildUi));
        buildUi.ConfigureButtonNavigation();
    }

    /// <summary>
    /// Repair and remove pieces never enter the grid. They go to the special button, and only when
    /// the list shows tags. When none are set up the special button is hidden, and the return value
    /// says whether the special row should show.
    /// </summary>
    static bool LoadPieces(BuildUi buildUi, IPieceList pieceList)
    {
        buildUi.m_tempPieces.Clear();
        pieceList.GetAvailablePiecesWithTag(buildUi.m_currentTagId, buildUi.m_currentBuildTool, buildUi.m_tempPieces);
        CurrentPieces.Clear();
        bool hasSpecialPieces = false;
        foreach (Piece piece in buildUi.m_tempPieces)
        {
            if (piece.m_repairPiece || piece.m_removePiece)
            {
                if (pieceList.ShowTags)
                {
                    hasSpecialPieces = true;
                    SetupSpecialButton(buildUi, piece);
                }
            }
            else
                CurrentPieces.Add(piece);
        }
        // m_tempPieces is shared scratch space on the BuildUi, so it is emptied again after use.
        buildUi.m_tempPieces.Clear();
        if (!hasSpecialPieces && buildUi.m_specialPieceButton)
            buildUi.m_specialPieceButton.gameObject.SetActive(false);

        return hasSpecialPieces;
    }

    /// <summary>
    /// Creates the special button from the piece button prefab the first time, as the container's
    /// first child, and reuses it afterwards. With several special pieces, the last one set up is
    /// what the button shows.
    /// </summary>
    static void SetupSpecialButton(BuildUi buildUi, Piece piece)
    {
        BuildUiPieceButton specialButton = buildUi.m_specialPieceButton;
        if (!specialButton)
        {
            specialButton = UnityEngine.Object.Instantiate(buildUi.m_pieceButtonPrefab, buildUi.m_specialButtonsContainer).GetComponent<BuildUiPieceButton>();
            specialButton.transform.SetAsFirstSibling();
            buildUi.m_specialPieceButton = specialButton;
        }
        specialButton.gameObject.SetActive(true);
        specialButton.Setup(piece, buildUi);
    }

    /// <summary>
    /// A missing or hidden search field counts as an empty search.
    /// </summary>
    static string GetSearchTerm(BuildUi buildUi) => !buildUi.m_searchField || !buildUi.m_searchField.isActiveAndEnabled ? string.Empty : buildUi.m_searchField.text;

    public static void UpdateSearch(BuildUi buildUi, string term)
    {
        // Non-blank text typed while a specific tag is selected switches to tag -1 and reloads the
        // buttons, instead of filtering only that tag's pieces.
        if (!string.IsNullOrWhiteSpace(term) && buildUi.m_currentTagId != -1)
        {
            buildUi.SetCurrentTag(-1);
            buildUi.UpdatePieceButtons();
            return;
        }

        ApplySearch(term);
        buildUi.ConfigureButtonNavigation();
    }

    static void ApplySearch(string term)
    {
        PieceSearchFilter.ApplySearch(term);
        // The grid is told the new count so it renders only filtered pieces.
        s_gridView.SetTotalItems(FilteredPieces.Count);
    }

    public static void UpdatePieceSelection(BuildUi buildUi, Piece selectedPiece)
    {
        if (TryGetTargetSelection(buildUi, selectedPiece, out GameObject target))
            EventSystem.current.SetSelectedGameObject(target);
    }

    /// <summary>
    /// Fallback order: the selected piece's button after scrolling to it, then the first visible
    /// grid button, then the show-all-tags button if the tag list is shown.
    /// </summary>
    static bool TryGetTargetSelection(BuildUi buildUi, Piece selectedPiece, out GameObject target)
    {
        if (PieceSearchFilter.TryFindFilteredPieceIndex(selectedPiece, out int filteredIndex))
        {
            s_gridView.ScrollToItem(filteredIndex);
            if (s_gridView.TryGetGridItem(filteredIndex, out target))
                return true;
        }
        if (FilteredPieces.Count > 0 && s_gridView.TryGetFirstVisibleItem(out target))
            return true;
        if (buildUi.m_tagListContainer.gameObject.activeSelf)
        {
            target = buildUi.m_showAllTagsButton.gameObject;
            // Returning the GameObject uses Unity's bool conversion, so a destroyed button yields
            // false.
            return target;
        }
        target = null;
        return false;
    }

    public static void FocusPiece(Piece piece)
    {
        if (PieceSearchFilter.TryFindFilteredPieceIndex(piece, out int filteredIndex))
            s_gridView.ScrollToItem(filteredIndex);
    }

    #endregion

    #region Navigation

    /// <summary>
    /// Up from the grid leads to the special button when it is shown, else to the search field.
    /// Left leads to the current tag's button, else to the show-all button.
    /// </summary>
    public static void ConfigureButtonNavigation(BuildUi buildUi)
    {
        Selectable topItem = buildUi.m_specialPieceButton && buildUi.m_specialPieceButton.gameObject.activeInHierarchy
            ? buildUi.m_specialPieceButton.GetComponent<Selectable>()
            : buildUi.m_searchField;
        Selectable sideItem = buildUi.TryGetTagButtonById(buildUi.m_currentTagId, out BuildUiTagButton currentTagButton) && currentTagButton
            ? currentTagButton.GetComponent<Selectable>()
            : buildUi.m_showAllTagsButton.GetComponent<Selectable>();
        s_gridView.EdgeNavigation = new Navigation { selectOnLeft = sideItem, selectOnUp = topItem };
        s_gridView.UpdateNavigation();

        GridNavigationUtility.ConfigureExplicitNavigation(buildUi.m_tagListScrollContent, buildUi.GetTagListEdgeNavigation());
        if (buildUi.m_specialPieceButton && buildUi.m_specialPieceButton.TryGetComponent(out Button specialButton))
            specialButton.navigation = buildUi.GetSpecialButtonNavigation();
    }

    public static GameObject GetFirstPieceButton() => s_gridView.TryGetFirstVisibleItem(out GameObject item) ? item : null;

    public static void SelectFirstPiece()
    {
        if (s_gridView.TryGetFirstVisibleItem(out GameObject item))
            EventSystem.current.SetSelectedGameObject(item);
    }

    /// <summary>
    /// Prefers the show-all-tags button while the tag list is shown, otherwise the first visible
    /// piece button.
    /// </summary>
    public static void SelectFirstAvailableButton(BuildUi buildUi)
    {
        if (buildUi.m_tagListContainer.gameObject.activeSelf)
        {
            if (buildUi.m_showAllTagsButton.TryGetComponent<Selectable>(out var button))
                button.Select();
        }
        else if (s_gridView.TryGetFirstVisibleItem(out GameObject item) && item.TryGetComponent(out Selectable pieceButton))
            pieceButton.Select();
    }

    #endregion

    #region Tag counts

    /// <summary>
    /// Counts are refreshed only while the tag list is visible.
    /// </summary>
    public static void ShowTagCounts(BuildUi buildUi)
    {
        if (!buildUi.m_tagListContainer.gameObject.activeSelf)
            return;

        IPieceList pieceList = buildUi.m_pieceLists[buildUi.m_currentPieceList];
        ShowTagCount(buildUi.m_showAllTagsButton, pieceList, buildUi.m_currentBuildTool);
        foreach (BuildUiTagButton tagButton in buildUi.m_tagButtons)
            ShowTagCount(tagButton, pieceList, buildUi.m_currentBuildTool);
    }

    /// <summary>
    /// Counts only grid pieces, skipping repair and remove pieces as LoadPieces does. A tag with 12
    /// grid pieces shows its localized name followed by a grey "(12)".
    /// </summary>
    static void ShowTagCount(BuildUiTagButton tagButton, IPieceList pieceList, PieceTable pieceTable)
    {
        s_tagPieces.Clear();
        pieceList.GetAvailablePiecesWithTag(tagButton.m_tagId, pieceTable, s_tagPieces);
        int count = 0;
        foreach (Piece piece in s_tagPieces)
        {
            if (!piece.m_repairPiece && !piece.m_removePiece)
                count++;
        }
        s_tagPieces.Clear();
        string value = Localization.instance.Localize(tagButton.m_displayName) + " <color=#A0A0A0>(" + count + ")</color>";
        foreach (TextMeshProUGUI text in tagButton.m_textMeshes)
            text.text = value;
    }

    #endregion

    #region Tooltip

    public static void OnHoverPiece(BuildUi buildUi)
    {
        if (s_tooltip == null)
            return;

        BuildUiPieceButton button = buildUi.m_currentHoveredPieceButton;
        // Only buttons with a PieceCell, meaning pooled grid buttons, get the tooltip; any other
        // hovered button hides it.
        if (button && button.TryGetComponent<PieceCell>(out _))
            s_tooltip.Show(button.Piece, (RectTransform)button.transform);
        else
            s_tooltip.Hide();

        // The game's info panel is visible exactly when the tooltip holds no piece.
        ShowGameInfoPanel(!s_tooltip.Piece);
    }

    public static void Update()
    {
        // The options row is placed once, after a forced canvas update so layout sizes are
        // current, and the layout is then refreshed around it.
        if (!s_optionsRow.IsPlaced)
        {
            Canvas.ForceUpdateCanvases();
            s_optionsRow.Place();
            RefreshLayout();
        }

        if (s_tooltip?.Piece)
        {
            BuildUiPieceButton button = s_buildUi.m_currentHoveredPieceButton;
            // When the hovered button now shows a different piece, the tooltip is rebuilt for it
            // without waiting for a new hover event.
            if (button && (UnityEngine.Object)button.Piece != (UnityEngine.Object)s_tooltip.Piece)
                OnHoverPiece(s_buildUi);
            // Unscaled time keeps the tooltip ticking while game time is paused or slowed.
            s_tooltip.Update(Time.unscaledDeltaTime);
        }

        if (MainConfig.gridModels.Value)
            MakeGridModels();
    }

    /// <summary>
    /// Instantiates the pieces still awaiting a model within a small per-frame budget, so the menu stays responsive.
    /// At least one model is made each frame regardless of the budget.
    /// </summary>
    static void MakeGridModels()
    {
        s_modelClock.Restart();
        bool madeModel = default;
        foreach (PieceCell cell in s_cells)
        {
            if (!cell.NeedsModel)
                continue;

            // The budget is checked only once a model has been made. If the first model takes 5
            // ms, the frame stops after it; if models are cheap, the frame keeps going until 2 ms
            // have passed. Cells whose MakeModel returns false do not count.
            if (madeModel && s_modelClock.Elapsed.TotalMilliseconds >= ModelBudgetMs)
                return;

            madeModel |= cell.MakeModel();
        }
    }
    #endregion
}

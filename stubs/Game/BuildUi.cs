// Stands in for the game: its build menu (BuildUi) and the piece and tag buttons in it. Awake builds the
// hierarchy of the game's prefab; the methods the plugin patches keep the game's names and parameters and
// are never inlined, so Harmony's patches always run.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BuildUi : MonoBehaviour
{
    public static BuildUi instance;

    public RectTransform m_tabContainer;
    public RectTransform m_tagListContainer;
    public RectTransform m_tagListScrollContent;
    public BuildUiTagButton m_showAllTagsButton;
    public List<BuildUiTagButton> m_tagButtons = new List<BuildUiTagButton>();
    public float m_tagListOpenOffset = 200f;
    public RectTransform m_pieceView;
    public ScrollRect m_pieceScrollRect;
    public TMP_InputField m_searchField;
    public RectTransform m_specialButtonsContainer;
    public BuildUiPieceButton m_specialPieceButton;
    public BuildUiPieceButton m_currentHoveredPieceButton;
    public GameObject m_pieceButtonPrefab;

    public PieceTable m_currentBuildTool;
    public IPieceList[] m_pieceLists = new IPieceList[0];
    public int m_currentPieceList;
    public int m_currentTagId = -1;
    public int m_availablePieceCount;
    public List<Piece> m_tempPieces = new List<Piece>();

    static readonly List<int> s_tags = new List<int>();

    void Awake()
    {
        instance = this;
        Vector2 center = new Vector2(0.5f, 0.5f), top = new Vector2(0.5f, 1f);
        RectTransform root = (RectTransform)transform;
        root.anchorMin = Vector2.zero;
        root.anchorMax = Vector2.one;
        root.sizeDelta = Vector2.zero;

        RectTransform bar = GameUi.CreateRect("bar", root, center, center, center, Vector2.zero, new Vector2(1085f, 490f));
        RectTransform window = GameUi.CreateRect("SelectionWindow", bar, Vector2.zero, Vector2.one, center, Vector2.zero, Vector2.zero);
        window.gameObject.AddComponent<Image>().sprite = GameUi.CreateSprite("panel_frame");
        m_tabContainer = GameUi.CreateRect("Tabs", window, Vector2.up, Vector2.one, top, Vector2.zero, new Vector2(0f, 40f));

        // The tag list hangs from the panel's left edge, under the tab strip.
        m_tagListContainer = GameUi.CreateRect("TagList", window, Vector2.zero, Vector2.up, Vector2.zero, Vector2.zero, new Vector2(200f, -50f));
        RectTransform layoutGroup = GameUi.CreateRect("LayoutGroup", m_tagListContainer, Vector2.up, Vector2.up, Vector2.up, Vector2.zero, new Vector2(200f, 440f));
        m_tagListScrollContent = GameUi.CreateRect("Content", layoutGroup, Vector2.zero, Vector2.one, center, Vector2.zero, Vector2.zero);
        VerticalLayoutGroup tagLayout = m_tagListScrollContent.gameObject.AddComponent<VerticalLayoutGroup>();
        tagLayout.spacing = 4f;
        tagLayout.childControlWidth = tagLayout.childForceExpandWidth = false;
        tagLayout.childControlHeight = tagLayout.childForceExpandHeight = false;
        m_showAllTagsButton = CreateTagButton(-1, "$tag_all", 0);

        m_pieceView = GameUi.CreateRect("PieceView", window, Vector2.zero, Vector2.one, center, Vector2.zero, Vector2.zero);
        m_pieceView.offsetMin = new Vector2(m_tagListOpenOffset, 0f);
        m_pieceView.offsetMax = new Vector2(0f, -50f);

        RectTransform search = GameUi.CreateRect("SearchField", m_pieceView, Vector2.up, Vector2.up, Vector2.up, new Vector2(8f, -4f), new Vector2(300f, 36f));
        Image searchFrame = search.gameObject.AddComponent<Image>();
        TextMeshProUGUI searchText = GameUi.CreateRect("Text", search, Vector2.zero, Vector2.one, center, Vector2.zero, Vector2.zero).gameObject.AddComponent<TextMeshProUGUI>();
        searchText.fontSize = 18f;
        m_searchField = search.gameObject.AddComponent<TMP_InputField>();
        m_searchField.targetGraphic = searchFrame;
        m_searchField.textComponent = searchText;
        m_searchField.onValueChanged.AddListener(UpdateSearch);

        m_specialButtonsContainer = GameUi.CreateRect("SpecialButtons", m_pieceView, Vector2.one, Vector2.one, Vector2.one, new Vector2(-8f, -4f), new Vector2(64f, 64f));

        RectTransform list = GameUi.CreateRect("PieceList", m_pieceView, Vector2.zero, Vector2.one, center, Vector2.zero, Vector2.zero);
        list.offsetMax = new Vector2(0f, -76f);
        RectTransform viewport = GameUi.CreateRect("Viewport", list, Vector2.zero, Vector2.one, center, Vector2.zero, Vector2.zero);
        RectTransform content = GameUi.CreateRect("Content", viewport, Vector2.up, Vector2.one, top, Vector2.zero, Vector2.zero);
        GridLayoutGroup grid = content.gameObject.AddComponent<GridLayoutGroup>();
        grid.cellSize = new Vector2(64f, 64f);
        grid.spacing = new Vector2(4f, 4f);
        grid.padding = new RectOffset(4, 4, 4, 4);
        content.gameObject.AddComponent<ContentSizeFitter>();
        m_pieceScrollRect = list.gameObject.AddComponent<ScrollRect>();
        m_pieceScrollRect.viewport = viewport;
        m_pieceScrollRect.content = content;

        // The prefab stands apart from the menu; each copy wires its own button in its Awake.
        m_pieceButtonPrefab = new GameObject("PieceButton", typeof(RectTransform));
        ((RectTransform)m_pieceButtonPrefab.transform).sizeDelta = new Vector2(64f, 64f);
        Image background = m_pieceButtonPrefab.AddComponent<Image>();
        background.color = new Color(0f, 0f, 0f, 0.5f);
        m_pieceButtonPrefab.AddComponent<Button>().targetGraphic = background;
        Image icon = GameUi.CreateRect("Icon", m_pieceButtonPrefab.transform, Vector2.zero, Vector2.one, center, Vector2.zero, new Vector2(-8f, -8f)).gameObject.AddComponent<Image>();
        m_pieceButtonPrefab.AddComponent<BuildUiPieceButton>().m_icon = icon;
    }

    // The menu starts on all pieces.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        SetCurrentTag(-1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroy()
    {
        if (ReferenceEquals(instance, this))
        {
            instance = null;
        }
        Destroy(m_pieceButtonPrefab);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenBuildMenu()
    {
        gameObject.SetActive(true);
        UpdateTagButtons();
        UpdatePieceButtons();
        if (!ZInput.IsMouseActive())
        {
            SelectFirstAvailableButton();
        }
    }

    public void CloseBuildMenu()
    {
        gameObject.SetActive(false);
    }

    public void SetCurrentTag(int tagId)
    {
        m_currentTagId = tagId;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateTagButtons()
    {
        foreach (BuildUiTagButton button in m_tagButtons)
        {
            DestroyImmediate(button.gameObject);
        }
        m_tagButtons.Clear();
        IPieceList pieceList = m_pieceLists[m_currentPieceList];
        m_tagListContainer.gameObject.SetActive(pieceList.ShowTags);
        pieceList.GetTags(m_currentBuildTool, s_tags);
        foreach (int tagId in s_tags)
        {
            m_tagButtons.Add(CreateTagButton(tagId, pieceList.GetTagName(tagId), m_tagButtons.Count + 1));
        }
        m_showAllTagsButton.ShowName();
    }

    // Nothing lays the list out, so each button is placed one row below the previous.
    BuildUiTagButton CreateTagButton(int tagId, string displayName, int row)
    {
        RectTransform rect = GameUi.CreateRect("Tag " + displayName, m_tagListScrollContent, Vector2.up, Vector2.one, new Vector2(0.5f, 1f), new Vector2(0f, -36f * row), new Vector2(0f, 32f));
        Image image = rect.gameObject.AddComponent<Image>();
        image.color = new Color(0f, 0f, 0f, 0.4f);
        Button button = rect.gameObject.AddComponent<Button>();
        button.targetGraphic = image;
        button.onClick.AddListener(() => OnTagClicked(tagId));
        TextMeshProUGUI text = GameUi.CreateRect("Text", rect, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero).gameObject.AddComponent<TextMeshProUGUI>();
        text.fontSize = 18f;
        BuildUiTagButton tagButton = rect.gameObject.AddComponent<BuildUiTagButton>();
        tagButton.m_tagId = tagId;
        tagButton.m_displayName = displayName;
        tagButton.m_textMeshes = new[] { text };
        tagButton.ShowName();
        return tagButton;
    }

    void OnTagClicked(int tagId)
    {
        SetCurrentTag(tagId);
        UpdatePieceButtons();
        if (!ZInput.IsMouseActive())
        {
            SelectFirstPiece();
        }
    }

    public bool TryGetTagButtonById(int tagId, out BuildUiTagButton button)
    {
        button = m_tagButtons.Find(b => b.m_tagId == tagId);
        return button;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePieceButtons()
    {
        Transform content = m_pieceScrollRect.content;
        for (int i = content.childCount - 1; i >= 0; i--)
        {
            DestroyImmediate(content.GetChild(i).gameObject);
        }
        m_tempPieces.Clear();
        m_pieceLists[m_currentPieceList].GetAvailablePiecesWithTag(m_currentTagId, m_currentBuildTool, m_tempPieces);
        m_availablePieceCount = m_tempPieces.Count;
        foreach (Piece piece in m_tempPieces)
        {
            Instantiate(m_pieceButtonPrefab, content).GetComponent<BuildUiPieceButton>().Setup(piece, this);
        }
        UpdateSearch(m_searchField.text);
    }

    // Shows the buttons whose piece name holds the term, spaces left out.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSearch(string term)
    {
        string wanted = term.Replace(" ", "").ToLowerInvariant();
        foreach (Transform child in m_pieceScrollRect.content)
        {
            if (child.TryGetComponent(out BuildUiPieceButton button))
            {
                child.gameObject.SetActive(button.m_searchTerm.Contains(wanted));
            }
        }
        ConfigureButtonNavigation();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePieceSelection(Piece selectedPiece)
    {
        foreach (Transform child in m_pieceScrollRect.content)
        {
            if (child.gameObject.activeSelf && child.TryGetComponent(out BuildUiPieceButton button) && button.Piece == selectedPiece)
            {
                EventSystem.current.SetSelectedGameObject(child.gameObject);
                return;
            }
        }
    }

    // Scrolls so that the button, by its place in the list, comes into view.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FocusPiece(BuildUiPieceButton button)
    {
        int count = m_pieceScrollRect.content.childCount;
        if (count > 1)
        {
            m_pieceScrollRect.verticalNormalizedPosition = 1f - (float)button.transform.GetSiblingIndex() / (count - 1);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ConfigureButtonNavigation()
    {
        GridNavigationUtility.ConfigureExplicitNavigation(m_tagListScrollContent, GetTagListEdgeNavigation());
        GridNavigationUtility.ConfigureExplicitNavigation(m_pieceScrollRect.content,
            new Navigation { selectOnUp = m_searchField, selectOnLeft = m_showAllTagsButton.GetComponent<Selectable>() });
        if (m_specialPieceButton)
        {
            m_specialPieceButton.GetComponent<Button>().navigation = GetSpecialButtonNavigation();
        }
    }

    public Navigation GetTagListEdgeNavigation()
    {
        GameObject first = GetFirstPieceButton();
        return new Navigation { mode = Navigation.Mode.Explicit, selectOnRight = first ? first.GetComponent<Selectable>() : null };
    }

    public Navigation GetSpecialButtonNavigation()
    {
        GameObject first = GetFirstPieceButton();
        return new Navigation { mode = Navigation.Mode.Explicit, selectOnLeft = m_searchField, selectOnDown = first ? first.GetComponent<Selectable>() : null };
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject GetFirstPieceButton()
    {
        foreach (Transform child in m_pieceScrollRect.content)
        {
            if (child.gameObject.activeSelf && child.TryGetComponent(out Selectable _))
            {
                return child.gameObject;
            }
        }
        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SelectFirstPiece()
    {
        GameObject first = GetFirstPieceButton();
        if (first)
        {
            EventSystem.current.SetSelectedGameObject(first);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnHoverPiece(BuildUiPieceButton button)
    {
        m_currentHoveredPieceButton = button;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SelectFirstAvailableButton()
    {
        if (m_tagListContainer.gameObject.activeSelf)
        {
            m_showAllTagsButton.GetComponent<Selectable>().Select();
        }
        else
        {
            SelectFirstPiece();
        }
    }
}

public class BuildUiPieceButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler
{
    public Image m_icon;
    Piece m_piece;
    BuildUi m_buildUi;
    internal string m_searchTerm = "";

    public Piece Piece => m_piece;

    void Awake() => GetComponent<Button>().onClick.AddListener(OnClick);

    void OnDestroy() => Localization.OnLanguageChange -= RefreshSearchTerm;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Piece piece, BuildUi buildUi)
    {
        m_piece = piece;
        m_buildUi = buildUi;
        m_icon.sprite = piece.m_icon;
        Player player = Player.m_localPlayer;
        m_icon.color = player && player.HaveRequirements(piece) ? Color.white : Color.gray;
        RefreshSearchTerm();
        Localization.OnLanguageChange += RefreshSearchTerm;
    }

    public void RefreshSearchTerm()
    {
        m_searchTerm = Localization.instance.Localize(m_piece.m_name).Replace(" ", "").ToLowerInvariant();
    }

    void OnClick()
    {
        if (Player.m_localPlayer && m_piece)
        {
            Player.m_localPlayer.SetSelectedPiece(m_piece);
        }
    }

    public void OnPointerEnter(PointerEventData eventData) => m_buildUi.OnHoverPiece(this);

    public void OnPointerExit(PointerEventData eventData) => m_buildUi.OnHoverPiece(null);

    public void OnSelect(BaseEventData eventData) => m_buildUi.FocusPiece(this);
}

public class BuildUiTagButton : MonoBehaviour
{
    public int m_tagId;
    public string m_displayName = "";
    public TextMeshProUGUI[] m_textMeshes = new TextMeshProUGUI[0];

    internal void ShowName()
    {
        foreach (TextMeshProUGUI text in m_textMeshes)
        {
            text.text = Localization.instance.Localize(m_displayName);
        }
    }
}

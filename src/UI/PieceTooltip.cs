/*
 * Builds one tooltip panel in the constructor, hidden under the root canvas, and reuses it for
 * every piece. Show fills it for a piece and a cell and remembers both, Update keeps it placed and
 * recounts materials every RequirementInterval seconds, and Hide clears the piece so Update stops
 * doing anything. The preview shows either a live model texture from PieceModels or the piece's
 * icon, never both. Requirement slots are pooled: they grow on demand and unused ones are
 * deactivated. Destroy removes the panel and stops the live model.
 */
using System.Collections.Generic;

using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace BetterBuildMenu.UI
{
    /// <summary>
    /// The piece tooltip, drawn into the root canvas and placed at the cursor or - without the
    /// mouse - beside the cell it belongs to.
    /// </summary>
    internal sealed class PieceTooltip
    {
        /// <summary>
        /// Used both as the panel size and in Place's overflow checks, so changing it also moves
        /// the point where the panel flips.
        /// </summary>
        private static readonly Vector2 s_size = new Vector2(470f, 180f);
        private static readonly Color s_nameColor = new Color(1f, 0.72f, 0.33f);
        private static readonly Color s_textColor = new Color(0.92f, 0.9f, 0.86f);

        /// <summary>
        /// Gap between the pointed-at spot and the panel's corner; Place applies it on whichever
        /// side the panel ends up.
        /// </summary>
        private const float CursorOffset = 24f;
        /// <summary>
        /// Seconds between recounts of the player's materials while the tooltip is open.
        /// </summary>
        private const float RequirementInterval = 0.25f;
        /// <summary>
        /// Smallest width of one requirement slot; the crafting-station slot may grow wider to fit
        /// its name.
        /// </summary>
        private const float RequirementWidth = 44f;

        private readonly RectTransform canvasRect;
        private readonly Camera canvasCamera;
        private readonly RectTransform root;
        private readonly RawImage model;
        private readonly Image icon;
        private readonly TextMeshProUGUI nameText;
        private readonly TextMeshProUGUI description;
        private readonly RectTransform requirementRow;
        private readonly TMP_Text fontTemplate;

        private readonly List<RequirementView> requirements = new List<RequirementView>();

        private Piece piece;
        private RectTransform cell;
        private float requirementTimer;

        public Piece Piece => piece;

        public PieceTooltip(Canvas canvas, Sprite background, TMP_Text fontTemplate)
        {
            // The root canvas's rect is the area Place keeps the panel inside, and its local space
            // is the one Place computes points in.
            canvasRect = (RectTransform)canvas.rootCanvas.transform;
            // Screen-space overlay canvases take a null camera in RectTransformUtility
            // conversions; other modes need the canvas's camera.
            canvasCamera = canvas.rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.rootCanvas.worldCamera;
            this.fontTemplate = fontTemplate;

            // A framed panel with an outline that never takes the pointer.
            root = CreateRect("BetterBuildMenu Tooltip", canvasRect);
            // Both anchors sit at the canvas centre, so anchoredPosition is an offset from there;
            // Place writes canvas-local points into it.
            root.SetAnchors(new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 1f));
            root.sizeDelta = s_size;

            Image frame = root.gameObject.AddComponent<Image>();
            frame.sprite = background;
            frame.type = Image.Type.Sliced;
            // Without a background sprite, a darker and more opaque plain colour is used instead.
            frame.color = background ? new Color(0.1f, 0.09f, 0.08f, 0.96f) : new Color(0.04f, 0.035f, 0.03f, 0.92f);
            frame.raycastTarget = false;

            Outline outline = root.gameObject.AddComponent<Outline>();
            outline.effectColor = new Color(0.55f, 0.42f, 0.25f, 0.8f);
            outline.effectDistance = new Vector2(2f, -2f);

            // With blocksRaycasts off, the panel and all its children let the pointer through, so
            // a tooltip under the cursor does not steal hover from the cells.
            CanvasGroup canvasGroup = root.gameObject.AddComponent<CanvasGroup>();
            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = false;

            // The preview: the piece's model, or its icon.
            RectTransform preview = CreateRect("Preview", root);
            preview.SetAnchors(new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), new Vector2(0f, 0.5f));
            preview.anchoredPosition = new Vector2(12f, 0f);
            preview.sizeDelta = new Vector2(156f, 156f);
            Image plate = preview.gameObject.AddComponent<Image>();
            plate.color = new Color(0f, 0f, 0f, 0.35f);
            plate.raycastTarget = false;

            // Model and icon fill the same preview; Show activates exactly one of them.
            model = CreateRect("Model", preview).gameObject.AddComponent<RawImage>();
            Stretch(model.rectTransform, 2f);
            model.raycastTarget = false;

            icon = CreateRect("Icon", preview).gameObject.AddComponent<Image>();
            Stretch(icon.rectTransform, 22f);
            icon.preserveAspect = true;
            icon.raycastTarget = false;

            RectTransform info = CreateRect("Info", root);
            info.SetAnchors(Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f));
            // The 180 left offset clears the preview, which runs from 12 to 168, plus a 12 gap.
            info.offsetMin = new Vector2(180f, 10f);
            info.offsetMax = new Vector2(-12f, -8f);

            nameText = CreateText("Name", info, 24f, s_nameColor);
            nameText.enableAutoSizing = true;
            nameText.fontSizeMin = 16f;
            nameText.fontSizeMax = 24f;
            nameText.textWrappingMode = TextWrappingModes.NoWrap;
            nameText.overflowMode = TextOverflowModes.Ellipsis;
            // The name takes the top 30 units of the info area.
            PlaceAtTop(nameText.rectTransform, 0f, 30f);

            requirementRow = CreateRect("Requirements", info);
            // The requirement row runs from 34 to 86 below the top of the info area.
            PlaceAtTop(requirementRow, 34f, 52f);
            HorizontalLayoutGroup layout = requirementRow.gameObject.AddComponent<HorizontalLayoutGroup>();
            layout.spacing = 6f;
            layout.childAlignment = TextAnchor.UpperLeft;
            layout.childControlWidth = false;
            layout.childControlHeight = false;
            layout.childForceExpandWidth = false;
            layout.childForceExpandHeight = false;

            description = CreateText("Description", info, 16f, s_textColor);
            description.textWrappingMode = TextWrappingModes.Normal;
            description.overflowMode = TextOverflowModes.Ellipsis;
            description.rectTransform.SetAnchors(Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f));
            description.rectTransform.offsetMin = Vector2.zero;
            // Ending 92 below the top keeps the description clear of the requirement row, which
            // ends at 86.
            description.rectTransform.offsetMax = new Vector2(0f, -92f);

            root.gameObject.SetActive(false);
        }

        /// <summary>
        /// Stops the live model even if the panel object is already gone.
        /// </summary>
        public void Destroy()
        {
            if (root)
            {
                Object.Destroy(root.gameObject);
            }
            PieceModels.HideLive();
        }

        public void Show(Piece piece, RectTransform cell)
        {
            // Hides instead for no piece, for the repair and remove tools, or when the config is
            // off, so callers can pass any hovered piece.
            if (!piece || piece.m_repairPiece || piece.m_removePiece || !MainConfig.tooltipAtCursor.Value)
            {
                Hide();
                return;
            }

            this.piece = piece;
            this.cell = cell;
            root.gameObject.SetActive(true);
            // On top of everything else in the canvas.
            root.SetAsLastSibling();

            nameText.text = Localization.instance.Localize(piece.m_name);
            description.text = Localization.instance.Localize(piece.m_description);

            // ShowLive may give no texture; HideLive then makes sure no live model keeps running
            // for an icon-only preview.
            Texture texture = MainConfig.tooltipModel.Value ? PieceModels.ShowLive(piece) : null;
            if (!texture)
            {
                PieceModels.HideLive();
            }

            model.texture = texture;
            model.gameObject.SetActive(texture);
            icon.sprite = piece.m_icon;
            icon.gameObject.SetActive(!texture);

            // Counts are filled at once, and the timer restarts so the next recount comes a full
            // interval later.
            UpdateRequirements();
            requirementTimer = RequirementInterval;

            // Placed right away so the panel never shows for a frame at its previous spot.
            Place();
        }

        public void Hide()
        {
            // A null piece makes Update return early until the next Show.
            piece = null;
            cell = null;

            if (root)
            {
                root.gameObject.SetActive(false);
            }
            PieceModels.HideLive();
        }

        /// <summary>Keeps the tooltip at the cursor or the cell, counts the materials the player has.</summary>
        public void Update(float deltaTime)
        {
            if (!piece)
            {
                return;
            }

            // Placed every frame so the panel follows the cursor or the selected cell.
            Place();
            PieceModels.UpdateLive(deltaTime);

            // The timer resets to the full interval rather than carrying the overshoot; at 60
            // frames a second that is a recount about every 15 frames.
            requirementTimer -= deltaTime;
            if (requirementTimer <= 0f)
            {
                requirementTimer = RequirementInterval;
                UpdateRequirements();
            }
        }

        /// <summary>At the cursor with the mouse about, off the cell it points at otherwise, flipped to stay on screen.</summary>
        private void Place()
        {
            Vector2 local;
            // Without an active mouse, the panel hangs off the cell; GetWorldCorners lists
            // bottom-left, top-left, top-right, bottom-right, so index 2 is the cell's top-right
            // corner.
            if (!ZInput.IsMouseActive() && cell)
            {
                Vector3[] corners = new Vector3[4];
                cell.GetWorldCorners(corners);
                local = canvasRect.InverseTransformPoint(corners[2]);
            }
            else
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, ZInput.pointerPosition, canvasCamera, out local);
            }

            Rect bounds = canvasRect.rect;
            // Flips left when the panel would run past the right edge; for example, with xMax 960
            // and local.x 600, 600 + 24 + 470 = 1094 > 960, so the pivot becomes right and the
            // panel spans 106 to 576.
            bool left = local.x + CursorOffset + s_size.x > bounds.xMax;
            // Flips upward when the panel would run past the bottom; for example, with yMin -540
            // and local.y -400, -400 - 24 - 180 = -604 < -540, so the panel grows up from -376.
            bool up = local.y - CursorOffset - s_size.y < bounds.yMin;

            root.pivot = new Vector2(left ? 1f : 0f, up ? 0f : 1f);
            root.anchoredPosition = new Vector2(
                local.x + (left ? -CursorOffset : CursorOffset),
                local.y + (up ? CursorOffset : -CursorOffset));
        }

        /// <summary>
        /// With no local player this returns early, so the slots keep whatever they last showed.
        /// </summary>
        private void UpdateRequirements()
        {
            Player player = Player.m_localPlayer;
            if (!player)
            {
                return;
            }

            // When building is free through the cheat or the piece's free-build global key, only
            // the needed amount is shown, in white.
            bool noCost = player.NoCostCheat() ||
                          (ZoneSystem.instance && ZoneSystem.instance.GetGlobalKey(piece.FreeBuildKey()));
            int count = 0;

            foreach (Piece.Requirement requirement in piece.m_resources)
            {
                // Entries with no item or a needed amount of zero or less are skipped and take no
                // slot.
                int needed = requirement.GetAmount(0);
                if (!requirement.m_resItem || needed <= 0)
                {
                    continue;
                }

                int have = player.GetInventory().CountItems(requirement.m_resItem.m_itemData.m_shared.m_name, -1, true);
                // Slots are filled in order; count ends as the number of slots in use.
                RequirementView view = GetRequirementView(count++);
                SetRequirementWidth(view, RequirementWidth);
                view.Icon.sprite = requirement.m_resItem.m_itemData.GetIcon();
                view.Icon.color = Color.white;
                view.Amount.text = noCost ? needed.ToString() : $"{have}/{needed}";
                // Red marks a material the player has too few of.
                view.Amount.color = noCost || have >= needed ? Color.white : Color.red;
            }

            // The station slot comes after the materials; only the cheat, not the global key,
            // makes it count as available.
            if (piece.m_craftingStation)
            {
                bool available = player.NoCostCheat() ||
                                 CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, player.transform.position);
                RequirementView view = GetRequirementView(count++);
                view.Icon.sprite = piece.m_craftingStation.m_icon;
                view.Icon.color = available ? Color.white : Color.gray;
                view.Amount.text = Localization.instance.Localize(piece.m_craftingStation.m_name);
                view.Amount.color = available ? Color.white : Color.red;
                // Width comes from the name's preferred width plus 6, and SetRequirementWidth
                // keeps it at least RequirementWidth.
                SetRequirementWidth(view, view.Amount.GetPreferredValues(view.Amount.text).x + 6f);
            }

            // Slots past count stay in the pool but are hidden rather than destroyed.
            for (int i = 0; i < requirements.Count; i++)
            {
                requirements[i].Root.SetActive(i < count);
            }
        }

        private static void SetRequirementWidth(RequirementView view, float width)
        {
            RectTransform rectTransform = (RectTransform)view.Root.transform;
            // Width floors at RequirementWidth: a name 30 wide gives 36, which becomes 44; height
            // is left as is.
            rectTransform.sizeDelta = new Vector2(Mathf.Max(RequirementWidth, width), rectTransform.sizeDelta.y);
        }

        private RequirementView GetRequirementView(int index)
        {
            // Grows the pool until the index exists; since callers pass count++, it adds at most
            // one slot per call.
            while (requirements.Count <= index)
            {
                RectTransform row = CreateRect("Requirement", requirementRow);
                row.sizeDelta = new Vector2(RequirementWidth, 52f);

                Image icon = CreateRect("Icon", row).gameObject.AddComponent<Image>();
                icon.rectTransform.SetAnchors(new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0.5f, 1f));
                icon.rectTransform.sizeDelta = new Vector2(32f, 32f);
                icon.rectTransform.anchoredPosition = Vector2.zero;
                icon.preserveAspect = true;
                icon.raycastTarget = false;

                TextMeshProUGUI amount = CreateText("Amount", row, 14f, Color.white);
                amount.alignment = TextAlignmentOptions.Top;
                amount.textWrappingMode = TextWrappingModes.NoWrap;
                amount.overflowMode = TextOverflowModes.Overflow;
                // The amount sits 33 below the slot's top, just under the 32-high icon.
                PlaceAtTop(amount.rectTransform, 33f, 18f);

                requirements.Add(new RequirementView { Root = row.gameObject, Icon = icon, Amount = amount });
            }

            return requirements[index];
        }

        private static RectTransform CreateRect(string name, Transform parent)
        {
            RectTransform rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            return rect;
        }

        /// <summary>
        /// Instance method because every text takes the tooltip's font template; all are top-left,
        /// rich-text and ignore the pointer.
        /// </summary>
        private TextMeshProUGUI CreateText(string name, Transform parent, float size, Color color)
        {
            TextMeshProUGUI text = UIHelpers.CreateText(name, parent, fontTemplate);
            text.fontSize = size;
            text.color = color;
            text.alignment = TextAlignmentOptions.TopLeft;
            text.richText = true;
            text.raycastTarget = false;

            return text;
        }

        /// <summary>
        /// The rect fills its parent minus the inset on every side: in the 156 preview, inset 2
        /// gives a 152 model and inset 22 a 112 icon area.
        /// </summary>
        private static void Stretch(RectTransform rect, float inset)
        {
            rect.SetAnchors(Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f));
            rect.offsetMin = new Vector2(inset, inset);
            rect.offsetMax = new Vector2(-inset, -inset);
        }

        /// <summary>
        /// Stretches across the parent's full width, anchored to its top, with top measured
        /// downward from the top edge.
        /// </summary>
        private static void PlaceAtTop(RectTransform rect, float top, float height)
        {
            rect.SetAnchors(Vector2.up, Vector2.one, new Vector2(0.5f, 1f));
            rect.anchoredPosition = new Vector2(0f, -top);
            rect.sizeDelta = new Vector2(0f, height);
        }

        /// <summary>
        /// The pooled parts of one requirement slot: its object, icon and amount text.
        /// </summary>
        private sealed class RequirementView
        {
            public GameObject Root;
            public Image Icon;
            public TextMeshProUGUI Amount;
        }
    }
}

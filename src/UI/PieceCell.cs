using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace BetterBuildMenu.UI
{
    /// <summary>
    /// One building button in the menu, wearing the mod's cell look.
    ///
    /// The button's children are moved into a square at its top, a caption is placed below that
    /// square, and a model image sits beside the icon. Rendering only toggles and fills these.
    /// </summary>
    internal sealed class PieceCell : MonoBehaviour
    {
        /// <summary>Room for the caption's two lines, below the square.</summary>
        public const float CaptionHeight = 28f;

        /// <summary>Tint for the model of a piece that cannot be built right now.</summary>
        private static readonly Color s_unavailableTint = new Color(0.6f, 0.6f, 0.6f, 0.8f);

        private BuildUiPieceButton button;
        private RectTransform square;
        private TextMeshProUGUI caption;
        private RawImage model;

        private Piece shownPiece;
        private bool modelTried;

        /// <summary>
        /// Cut a square out of the top of the button, move the button's children into it, and add
        /// the caption and the model image.
        /// </summary>
        public static PieceCell Attach(RectTransform buttonRect, Vector2 squareSize, TMP_Text fontTemplate)
        {
            RectTransform square = new GameObject("Square", typeof(RectTransform)).GetComponent<RectTransform>();
            square.SetParent(buttonRect, false);
            square.SetAnchors(new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0.5f, 1f));
            square.sizeDelta = squareSize;
            square.anchoredPosition = Vector2.zero;

            // Walks backwards so that each child moved out does not shift the indices still to
            // visit; the new square is already a child and is skipped.
            for (int i = buttonRect.childCount - 1; i >= 0; i--)
            {
                Transform child = buttonRect.GetChild(i);
                if (child != square)
                {
                    child.SetParent(square, false);
                    // Putting each moved child first while walking backwards keeps the children in
                    // their original order inside the square.
                    child.SetAsFirstSibling();
                }
            }

            PieceCell cell = buttonRect.gameObject.AddComponent<PieceCell>();
            cell.button = buttonRect.GetComponent<BuildUiPieceButton>();
            cell.square = square;

            cell.caption = CreateCaption(buttonRect, fontTemplate);
            // The model image is made from the icon after the move, so it takes the icon's place
            // and offsets inside the square.
            cell.model = CreateModel((RectTransform)cell.button.m_icon.transform);

            return cell;
        }

        private static TextMeshProUGUI CreateCaption(RectTransform parent, TMP_Text fontTemplate)
        {
            TextMeshProUGUI text = UIHelpers.CreateText("Caption", parent, fontTemplate);
            text.rectTransform.SetAnchors(Vector2.zero, Vector2.right, new Vector2(0.5f, 0f));
            text.rectTransform.sizeDelta = new Vector2(-4f, CaptionHeight);
            text.rectTransform.anchoredPosition = new Vector2(0f, 1f);
            text.fontSize = 11.5f;
            text.lineSpacing = -20f;
            text.color = new Color(0.93f, 0.9f, 0.84f);
            text.alignment = TextAlignmentOptions.Top;
            text.textWrappingMode = TextWrappingModes.Normal;
            text.overflowMode = TextOverflowModes.Ellipsis;
            text.raycastTarget = false;

            return text;
        }

        private static RawImage CreateModel(RectTransform icon)
        {
            RawImage image = new GameObject("Model", typeof(RectTransform)).AddComponent<RawImage>();
            RectTransform rect = image.rectTransform;
            rect.SetParent(icon.parent, false);
            // Right after the icon, drawn over it.
            rect.SetSiblingIndex(icon.GetSiblingIndex() + 1);
            rect.SetAnchors(icon.anchorMin, icon.anchorMax, icon.pivot);
            rect.offsetMin = icon.offsetMin;
            rect.offsetMax = icon.offsetMax;
            image.raycastTarget = false;
            image.gameObject.SetActive(false);

            return image;
        }

        /// <summary>Whatever size the icon floats in, the square stays square.</summary>
        public void SetSquareSize(Vector2 size)
        {
            square.sizeDelta = size;
        }

        /// <summary>The part of Piece.UpdateAvailable that decides what the button shows.</summary>
        public void Render()
        {
            shownPiece = button.Piece;
            // A new piece stands up its own model, once.
            modelTried = false;

            // The caption is hidden for an empty cell, and its text is only touched when a piece
            // is shown.
            caption.gameObject.SetActive(MainConfig.showCaptions.Value && shownPiece);
            if (shownPiece)
            {
                caption.text = Localization.instance.Localize(shownPiece.m_name);
            }

            Texture texture = null;
            // A still already cached counts as tried, so such a cell never asks for a model within
            // the frame budget.
            if (MainConfig.gridModels.Value && shownPiece && PieceModels.TryGetStill(shownPiece, out texture))
            {
                modelTried = true;
            }
            ShowModel(texture);
        }

        /// <summary>Whether the cell is up for standing its model up, within the per-frame budget.</summary>
        public bool NeedsModel =>
            !modelTried && MainConfig.gridModels.Value && shownPiece && isActiveAndEnabled;

        /// <summary>Stand the shown piece's model up and put it on. False when there was nothing to stand up.</summary>
        public bool MakeModel()
        {
            modelTried = true;

            // False when the still was already cached, so the caller only counts stills made in
            // this call against its budget.
            bool madeNow = !PieceModels.TryGetStill(shownPiece, out Texture texture);
            if (madeNow)
            {
                texture = PieceModels.MakeStill(shownPiece);
            }
            ShowModel(texture);

            return madeNow;
        }

        private void ShowModel(Texture texture)
        {
            // A missing or destroyed texture counts as no model, and the icon stays visible.
            bool modelled = texture;

            model.texture = texture;
            model.gameObject.SetActive(modelled);

            // The game dims unbuildable pieces by tinting the icon; the model gets its own tint.
            bool available = button.m_icon.color == Color.white ||
                             (Player.m_localPlayer && Player.m_localPlayer.NoCostCheat());
            model.color = available ? Color.white : s_unavailableTint;

            // The icon is hidden while a model is shown.
            button.m_icon.enabled = !modelled;
        }
    }
}

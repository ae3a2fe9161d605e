/*
 * Shared UI building helpers for the mod: a chained anchor-and-pivot setter, a sprite lookup by
 * name with a cache, creation of text objects that borrow a template's font, and a corner grip for
 * resizing a panel.
 */
using System.Collections.Generic;

using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace BetterBuildMenu.UI
{
    internal static class UIHelpers
    {
        /// <summary>
        /// Holds misses too, stored as null, so a name that was not found is never searched again.
        /// </summary>
        private static readonly Dictionary<string, Sprite> s_sprites = new Dictionary<string, Sprite>();

        /// <summary>Chained anchors: set the two points and the pivot together.</summary>
        public static RectTransform SetAnchors(this RectTransform rect, Vector2 min, Vector2 max, Vector2 pivot)
        {
            rect.anchorMin = min;
            rect.anchorMax = max;
            rect.pivot = pivot;
            return rect;
        }

        public static Sprite GetSprite(string name)
        {
            if (!s_sprites.TryGetValue(name, out Sprite sprite))
            {
                // Scans every loaded sprite and takes the first whose name matches exactly; a
                // sprite loaded after a miss for its name is not found.
                foreach (Sprite candidate in Resources.FindObjectsOfTypeAll<Sprite>())
                {
                    if (candidate.name == name)
                    {
                        sprite = candidate;
                        break;
                    }
                }
                s_sprites[name] = sprite;
            }

            return sprite;
        }

        /// <summary>A new text object with the template's font, inactive while it is being set up.</summary>
        public static TextMeshProUGUI CreateText(string name, Transform parent, TMP_Text fontTemplate)
        {
            GameObject gameObject = new GameObject(name, typeof(RectTransform));
            gameObject.SetActive(false);
            gameObject.transform.SetParent(parent, false);

            TextMeshProUGUI text = gameObject.AddComponent<TextMeshProUGUI>();
            // Without a template, the text keeps TextMeshPro's default font and material.
            if (fontTemplate)
            {
                text.font = fontTemplate.font;
                text.fontSharedMaterial = fontTemplate.fontSharedMaterial;
            }

            gameObject.SetActive(true);
            return text;
        }

        /// <summary>Grip for dragging the panel's size, with a tilted double arrow.</summary>
        public static GameObject CreateResizer(Transform parent)
        {
            GameObject resizer = new GameObject("Resizer", typeof(RectTransform));
            resizer.transform.SetParent(parent, false);

            // Kept out of the parent's layout so it holds its own corner.
            resizer.AddComponent<LayoutElement>().ignoreLayout = true;

            RectTransform rect = resizer.GetComponent<RectTransform>();
            // Anchored and pivoted at the parent's bottom-right corner; the offset of (10, -10)
            // pushes it 10 out to the right and 10 below.
            rect.SetAnchors(Vector2.right, Vector2.right, Vector2.right);
            rect.sizeDelta = new Vector2(42.5f, 42.5f);
            rect.anchoredPosition = new Vector2(10f, -10f);

            Image rounded = resizer.AddComponent<Image>();
            rounded.type = Image.Type.Sliced;
            rounded.sprite = GetSprite("button");
            rounded.color = new Color(1f, 1f, 1f, 0.95f);

            // Starts fully transparent; the group's blocksRaycasts stays at its default, so the
            // grip still takes the pointer while unseen.
            resizer.AddComponent<CanvasGroup>().alpha = 0f;

            // Copying the popup's body text carries over the game's font and style; without a
            // popup, a plain text object is made instead.
            TextMeshProUGUI icon = UnifiedPopup.instance
                ? Object.Instantiate(UnifiedPopup.instance.bodyText, resizer.transform, false)
                : new GameObject("Icon", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            icon.name = "Icon";
            // Needed for the fallback branch, which is created without a parent.
            icon.transform.SetParent(resizer.transform, false);
            icon.rectTransform.SetAnchors(Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f));
            icon.rectTransform.sizeDelta = Vector2.zero;
            icon.rectTransform.anchoredPosition = Vector2.zero;
            icon.richText = true;
            icon.enableAutoSizing = false;
            icon.textWrappingMode = TextWrappingModes.NoWrap;
            icon.overflowMode = TextOverflowModes.Overflow;
            icon.alignment = TextAlignmentOptions.Center;
            icon.color = Color.white;
            icon.fontSize = 24f;
            // The TextMeshPro rotate tag tilts the horizontal double arrow into a diagonal.
            icon.text = "<rotate=-45>↔</rotate>";

            return resizer;
        }
    }
}

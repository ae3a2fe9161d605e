using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace CyvaNix.ModSettings;

internal static class ModSettings
{
	private const float Width = 600f;

	private const float RowHeight = 30f;

	private static BaseUnityPlugin m_plugin;

	private static GameObject m_window;

	// Where the window was left, so it opens there again, in this scene or the next.
	private static Vector2 m_position;

	public static void Init(BaseUnityPlugin plugin)
	{
		m_plugin = plugin;
		// Removing first keeps a single subscription however often Init is called.
		SceneManager.sceneLoaded -= OnSceneLoaded;
		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		// Only scenes with the game's menu get the button; it needs no patch, so it is there even
		// when the plugin is switched off.
		if (Menu.instance == null || m_plugin == null)
		{
			return;
		}
		Transform dialog = Menu.instance.m_menuDialog;
		// Hangs below the menu's own buttons.
		RectTransform rect = CreateRect("ModSettings Button", dialog, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(-150f, -50f), new Vector2(150f, -10f));
		Button button = AddButton(rect, m_plugin.Info.Metadata.Name + " settings");
		button.onClick.AddListener(delegate
		{
			OpenOrClose(dialog);
		});
	}

	private static void OpenOrClose(Transform dialog)
	{
		if (m_window != null)
		{
			Close();
			return;
		}
		ConfigFile config = m_plugin.Config;
		ICollection<ConfigEntryBase> entries = ((IDictionary<ConfigDefinition, ConfigEntryBase>)config).Values;
		// A title row, one row per setting and a row for the close button, plus a margin below.
		float height = RowHeight * (entries.Count + 2) + 10f;
		Transform canvas = dialog.GetComponentInParent<Canvas>().rootCanvas.transform;
		RectTransform window = CreateRect("ModSettings Window", canvas, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(-Width / 2f, -height / 2f), new Vector2(Width / 2f, height / 2f));
		m_window = window.gameObject;
		window.gameObject.AddComponent<Image>().color = new Color(0.12f, 0.12f, 0.12f, 0.95f);

		RectTransform title = CreateRow("Title", window, 0);
		title.gameObject.AddComponent<Image>().color = new Color(0.25f, 0.2f, 0.15f, 1f);
		AddText(title, m_plugin.Info.Metadata.Name + " " + m_plugin.Info.Metadata.Version, TextAlignmentOptions.Center);
		DragMove drag = title.gameObject.AddComponent<DragMove>();
		drag.Target = window;
		drag.OnMoved = delegate(Vector2 position)
		{
			m_position = position;
		};
		// The screen may have shrunk since the window was left there.
		window.anchoredPosition = drag.Clamp(m_position);

		int index = 1;
		foreach (ConfigEntryBase entry in entries)
		{
			RectTransform row = CreateRow("Row " + entry.Definition.Section + "/" + entry.Definition.Key, window, index++);
			TMP_Text label = AddText(row, entry.Definition.Section + " / " + entry.Definition.Key, TextAlignmentOptions.Left);
			label.rectTransform.anchorMax = new Vector2(0.5f, 1f);
			label.rectTransform.offsetMin = new Vector2(10f, 0f);
			if (entry.BoxedValue is bool on)
			{
				AddToggle(row, entry, on);
			}
			else
			{
				AddField(row, entry);
			}
		}

		RectTransform close = CreateRect("Close", window, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(-60f, 8f), new Vector2(60f, 8f + RowHeight - 4f));
		AddButton(close, "Close").onClick.AddListener(Close);
	}

	private static void Close()
	{
		// Built afresh on each opening, so it always shows the current values.
		UnityEngine.Object.Destroy(m_window);
		m_window = null;
	}

	private static void AddToggle(RectTransform row, ConfigEntryBase entry, bool on)
	{
		RectTransform box = CreateRect("Toggle", row, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, -12f), new Vector2(24f, 12f));
		Image background = box.gameObject.AddComponent<Image>();
		background.color = new Color(0.3f, 0.3f, 0.3f, 1f);
		Image tick = CreateRect("Tick", box, Vector2.zero, Vector2.one, new Vector2(5f, 5f), new Vector2(-5f, -5f)).gameObject.AddComponent<Image>();
		tick.color = new Color(1f, 0.62f, 0.22f, 1f);
		Toggle toggle = box.gameObject.AddComponent<Toggle>();
		toggle.targetGraphic = background;
		toggle.graphic = tick;
		toggle.isOn = on;
		toggle.onValueChanged.AddListener(delegate(bool value)
		{
			entry.BoxedValue = value;
			m_plugin.Config.Save();
		});
	}

	private static void AddField(RectTransform row, ConfigEntryBase entry)
	{
		RectTransform rect = CreateRect("Field", row, new Vector2(0.5f, 0f), Vector2.one, new Vector2(0f, 3f), new Vector2(-10f, -3f));
		rect.gameObject.AddComponent<Image>().color = new Color(0.2f, 0.2f, 0.2f, 1f);
		TMP_Text text = AddText(rect, "", TextAlignmentOptions.Left);
		text.rectTransform.offsetMin = new Vector2(6f, 0f);
		TMP_InputField field = rect.gameObject.AddComponent<TMP_InputField>();
		field.textViewport = rect;
		field.textComponent = text;
		field.text = entry.GetSerializedValue();
		field.onEndEdit.AddListener(delegate(string value)
		{
			string old = entry.GetSerializedValue();
			try
			{
				entry.SetSerializedValue(value);
			}
			catch (Exception)
			{
				// A value it cannot read leaves the entry as it was.
			}
			// Shows what the entry now holds: its old value after a bad one, or the new value as
			// the entry keeps it (a number out of range comes back clamped).
			field.text = entry.GetSerializedValue();
			if (field.text != old)
			{
				m_plugin.Config.Save();
			}
		});
	}

	private static Button AddButton(RectTransform rect, string label)
	{
		Image image = rect.gameObject.AddComponent<Image>();
		image.color = new Color(0.3f, 0.25f, 0.2f, 1f);
		AddText(rect, label, TextAlignmentOptions.Center);
		Button button = rect.gameObject.AddComponent<Button>();
		button.targetGraphic = image;
		return button;
	}

	private static TMP_Text AddText(RectTransform parent, string value, TextAlignmentOptions alignment)
	{
		TextMeshProUGUI text = CreateRect("Text", parent, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero).gameObject.AddComponent<TextMeshProUGUI>();
		text.text = value;
		text.fontSize = 18f;
		text.alignment = alignment;
		// Clicks and drags go to the button, field or title bar beneath the text.
		text.raycastTarget = false;
		return text;
	}

	// Rows are stacked from the top of the window, the title bar being row 0.
	private static RectTransform CreateRow(string name, RectTransform window, int index)
	{
		return CreateRect(name, window, new Vector2(0f, 1f), Vector2.one, new Vector2(0f, -RowHeight * (index + 1)), new Vector2(0f, -RowHeight * index));
	}

	private static RectTransform CreateRect(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 offsetMin, Vector2 offsetMax)
	{
		RectTransform rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
		rect.SetParent(parent, false);
		rect.anchorMin = anchorMin;
		rect.anchorMax = anchorMax;
		rect.offsetMin = offsetMin;
		rect.offsetMax = offsetMax;
		return rect;
	}
}

/*
 * Sets up the build-menu mod at load: it binds the settings, copies values left under renamed
 * config sections onto the new entries and, when the mod is enabled, applies the Harmony patches
 * and keeps the build UI in step with the config. Awake must bind the settings before anything
 * reads them. Every handler it registers ends in BuildUiController.ApplyConfig. Saving on each
 * setting change is turned off, so the file is only written by explicit Save calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace BetterBuildMenu;

[BepInPlugin("CyvaNix.BetterBuildMenu", "BetterBuildMenu", "1.0.1")]
[BepInDependency("com.jotunn.jotunn", BepInDependency.DependencyFlags.HardDependency)]
[NetworkCompatibility(CompatibilityLevel.NotEnforced, VersionStrictness.None)]
public class BetterBuildMenuPlugin : BaseUnityPlugin
{
    public const string PluginName = "BetterBuildMenu";

    public const string PluginVersion = "1.0.1";

    public const string PluginAuthor = "CyvaNix";

    internal const string PluginGUID = "CyvaNix.BetterBuildMenu";

    internal const string PluginCopy = "Copyright © CyvaNix 2026";

    public const string PluginLink = "https://discord.example/invite";

    private Harmony harmony;

    public static BetterBuildMenuPlugin plugininstance;

    internal static ConfigFile ConfigFile;

    internal static ConfigFileWatcher ConfigFileWatcher;

    public void Awake()
    {
        plugininstance = this;
        ConfigFile = base.Config;
        ConfigFileWatcher = new ConfigFileWatcher(base.Config, 1000L);
        // Turned off so that binding every entry and carrying over old values does not rewrite the
        // file once per setting.
        base.Config.SaveOnConfigSet = false;
        MainConfig.InitConfigs(base.Config);
        CyvaNix.ModSettings.ModSettings.Init(this);
        // Saves the freshly bound entries so they appear in the file, then applies them to the UI,
        // even when the mod is disabled.
        UpdatePlugin();
        // modEnabled is read only here, so changing it takes effect on the next start. When it is
        // off, nothing is patched and no handler is registered.
        if (MainConfig.modEnabled.Value)
        {
            harmony = Harmony.CreateAndPatchAll(Assembly.GetExecutingAssembly(), "CyvaNix.BetterBuildMenu");
            ConfigFileWatcher.OnConfigFileReloaded += delegate
            {
                // The file was just read from disk, so it is not saved back; only the UI is
                // refreshed.
                UpdatePlugin(saveConfig: false);
            };
            SynchronizationManager.OnConfigurationWindowClosed += delegate
            {
                // Saves as well, so values changed in the configuration window are written to the
                // file.
                UpdatePlugin();
            };
            base.Config.SettingChanged += delegate
            {
                // Applies each single change at once without saving; saving is left to
                // UpdatePlugin.
                BuildUiController.ApplyConfig();
            };
            Game.isModded = true;
        }
    }

    private void OnDestroy()
    {
        // harmony stays null when the mod was disabled at load.
        harmony?.UnpatchSelf();
    }

    private void UpdatePlugin(bool saveConfig = true)
    {
        if (saveConfig)
        {
            base.Config.Save();
        }
        BuildUiController.ApplyConfig();
    }
}

/// <summary>
/// Holds the mod's settings as static entries, bound once by InitConfigs and read through their
/// Value.
/// </summary>
internal static class MainConfig
{
    public enum SearchMode
    {
        Vanilla,
        Advanced
    }

    /// <summary>
    /// Bounds of the Grid Size percentage, also used as its acceptable range.
    /// </summary>
    public const int MinGridSize = 100;

    public const int MaxGridSize = 200;

    public const int GridSizeStep = 5;

    public static ConfigEntry<bool> modEnabled;

    public static ConfigEntry<bool> canMovePanel;

    public static ConfigEntry<bool> canResizePanel;

    public static ConfigEntry<float> panelPositionX;

    public static ConfigEntry<float> panelPositionY;

    public static ConfigEntry<float> panelExtraWidth;

    public static ConfigEntry<float> panelExtraHeight;

    public static ConfigEntry<bool> showCaptions;

    public static ConfigEntry<bool> gridModels;

    public static ConfigEntry<int> gridSize;

    public static ConfigEntry<bool> tooltipAtCursor;

    public static ConfigEntry<bool> tooltipModel;

    public static ConfigEntry<SearchMode> searchMode;

    /// <summary>
    /// Maps a current section name, without its numeric prefix, to earlier section names whose
    /// orphaned entries should carry into it, in addition to sections with the same name.
    /// </summary>
    private static readonly Dictionary<string, string[]> OldSections = new Dictionary<string, string[]>();

    public static void InitConfigs(ConfigFile config)
    {
        modEnabled = config.BindConfigInOrder("General Settings", "Enable Plugin", true, "Enable plugin.\n(Restart required. It is read before connecting to a server, so it is a local setting).\n", false);
        canMovePanel = config.BindConfigInOrder("Panel", "Can Move Panel", true, "On: drag the build menu by any empty space on it to move it. Off: the build menu stays where it is.", false);
        canResizePanel = config.BindConfigInOrder("Panel", "Can Resize Panel", true, "On: drag the button that shows at the lower-right corner of the build menu to resize it. Off: the build menu keeps its size.", false);
        panelPositionX = config.BindConfigInOrder("Panel", "Panel Position X", 0f, "How far the build menu is moved right from where the game puts it. Set by dragging the build menu. 0 is the game's position.", false);
        panelPositionY = config.BindConfigInOrder("Panel", "Panel Position Y", 0f, "How far the build menu is moved up from where the game puts it. Set by dragging the build menu. 0 is the game's position.", false);
        panelExtraWidth = config.BindConfigInOrder("Panel", "Panel Extra Width", 0f, "Width added to the game's build menu width of 1085. Set by resizing the build menu. 0 is the game's size, and less than 0 makes it narrower.", false);
        panelExtraHeight = config.BindConfigInOrder("Panel", "Panel Extra Height", 260f, "Height added to the game's build menu height of 490. Set by resizing the build menu. 0 is the game's size, and less than 0 makes it shorter.", false);
        showCaptions = config.BindConfigInOrder("Grid", "Show Captions", true, "On: each piece's name is shown under its icon in the build menu, and the cells are made taller to fit it. Off: icons only, as the game shows them.", false);
        gridModels = config.BindConfigInOrder("Grid", "3D In Grid", true, "On: the build menu shows a 3D picture of each piece instead of the game's icon. The pictures are made a few at a time as the pieces come into view, then kept until you log out. Pieces with nothing to show in 3D, such as the hoe's ground tools, keep their icons.", false);
        // With AcceptableValueRange, BepInEx clamps values outside 100–200 to the range.
        gridSize = config.BindConfigInOrder("Grid", "Grid Size", 145, $"The size of the build menu's cells, as a percentage of the game's size (from {100} to {200}). Also set with the - and + buttons at the top of the build menu.", false, true, true, new AcceptableValueRange<int>(MinGridSize, MaxGridSize));
        tooltipAtCursor = config.BindConfigInOrder("Tooltip", "Tooltip At Cursor", true, "On: pointing at a piece in the build menu shows its name, cost and description beside the cursor (beside the selected piece with a controller). Off: only the game's panel shows them.", false);
        tooltipModel = config.BindConfigInOrder("Tooltip", "3D In Tooltip", true, "On: the tooltip shows a turning 3D model of the piece. Off: it shows the game's icon.", false);
        searchMode = config.BindConfigInOrder("Search", "Search Mode", SearchMode.Advanced, "Vanilla: searches as the game does, for the text as typed with the spaces left out. Advanced: each word typed must be found in the piece's name or in the names of its materials, in any order, so \"stone wall\" or \"wood iron\" find what you expect.", false);
        // Must come after every bind: only bound entries can receive old values, and whatever
        // stays unbound is an orphan to match against.
        CarryOverOldSections(config);
    }

    /// <summary>
    /// Moves values from orphaned entries whose section was renamed onto the bound entry with the
    /// same key. For example, an orphan "1 - Grid" / "Grid Size" = 160 matches the bound "Grid" /
    /// "Grid Size", and if that entry is still at its default of 145, it becomes 160.
    /// </summary>
    private static void CarryOverOldSections(ConfigFile config)
    {
        Dictionary<ConfigDefinition, string> dictionary;
        try
        {
            // OrphanedEntries is not public on ConfigFile, so it is read by reflection. A missing
            // property gives null and ends the method.
            dictionary = typeof(ConfigFile).GetProperty("OrphanedEntries", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(config) as Dictionary<ConfigDefinition, string>;
        }
        catch (Exception ex)
        {
            Jotunn.Logger.LogWarning("[BetterBuildMenu] Could not look for settings under old section names: " + ex.Message);
            return;
        }
        if (dictionary == null || dictionary.Count == 0)
        {
            return;
        }
        int num = 0;
        int num2 = 0;
        HashSet<ConfigEntryBase> hashSet = new HashSet<ConfigEntryBase>();
        // The caller's setting is restored in finally, even if a step throws.
        bool saveOnConfigSet = config.SaveOnConfigSet;
        config.SaveOnConfigSet = false;
        try
        {
            // Highest section number first, so that of several old copies of a key the
            // highest-numbered one is used. ToList is needed because entries are removed from the
            // dictionary inside the loop.
            foreach (ConfigDefinition item in dictionary.Keys.OrderByDescending((ConfigDefinition d) => SectionNumber(d.Section)).ToList())
            {
                string oldName = SectionName(item.Section);
                // A match has the same key but a different section, where the two section names
                // are equal once their numeric prefixes are stripped, or the bound section lists
                // the old name in OldSections.
                ConfigEntryBase configEntryBase = ((IDictionary<ConfigDefinition, ConfigEntryBase>)config).Values.FirstOrDefault((ConfigEntryBase e) => e.Definition.Key == item.Key && e.Definition.Section != item.Section && (SectionName(e.Definition.Section) == oldName || (OldSections.TryGetValue(SectionName(e.Definition.Section), out var value) && value.Contains(oldName))));
                if (configEntryBase == null)
                {
                    continue;
                }
                // Only the first orphan matched to an entry is copied, and only when the entry
                // still holds its default, so a value the user already set is kept.
                if (hashSet.Add(configEntryBase) && object.Equals(configEntryBase.BoxedValue, configEntryBase.DefaultValue))
                {
                    try
                    {
                        // Parses the old text as the entry's type. A value that does not parse is
                        // logged and skipped.
                        configEntryBase.SetSerializedValue(dictionary[item]);
                        num++;
                    }
                    catch (Exception ex2)
                    {
                        Jotunn.Logger.LogWarning("[BetterBuildMenu] Could not carry over " + item.Section + " / " + item.Key + ": " + ex2.Message);
                    }
                }
                // Dropped from the orphans even when nothing was copied, so the save below does
                // not keep it under its old section.
                dictionary.Remove(item);
                num2++;
            }
        }
        finally
        {
            config.SaveOnConfigSet = saveOnConfigSet;
        }
        // num2 counts matched orphans, while num counts only the values that were copied; any
        // match changes the file, so one save covers them all.
        if (num2 > 0)
        {
            config.Save();
            Jotunn.Logger.LogInfo($"[BetterBuildMenu] Carried {num} setting(s) over from old section names in the config file.");
        }
    }

    /// <summary>
    /// Strips a leading "number -" prefix: "2 - Panel" and "2-Panel" both give "Panel", and null
    /// gives "".
    /// </summary>
    private static string SectionName(string section)
    {
        return Regex.Replace(section ?? "", "^\\d+\\s*-\\s*", "");
    }

    private static int SectionNumber(string section)
    {
        // "12 - Grid" gives 12, while "Grid" and null give -1, which sorts last.
        Match match = Regex.Match(section ?? "", "^(\\d+)\\s*-");
        if (!match.Success)
        {
            return -1;
        }
        return int.Parse(match.Groups[1].Value);
    }
}

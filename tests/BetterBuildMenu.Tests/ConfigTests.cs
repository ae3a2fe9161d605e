/*
 * Starts the plugin through a Host on a folder made from the given config text, then checks the
 * result. The first test feeds old numbered sections such as "[2 - Panel]" and checks both the
 * entry values and the config text left afterwards. The second turns the plugin off and checks
 * that nothing is patched and the build menu keeps the game's own buttons.
 */
using System.Linq;
using BetterBuildMenu.UI;
using Example;
using HarmonyLib;
using UnityEngine;
using Xunit;
using static BetterBuildMenu.Tests.Support;

namespace BetterBuildMenu.Tests;

public class ConfigTests
{
    [Fact]
    public void Old_sections_carry_over_into_default_entries_and_leave_the_file()
    {
        string folder = FolderWith(
            "[Panel]\nPanel Extra Width = 50\n" +
            "[2 - Panel]\nCan Move Panel = false\nPanel Extra Width = 99\nPanel Position X = x1y\n" +
            "[2 - Grid]\nGrid Size = 120\n[3 - Grid]\nGrid Size = 150\n" +
            "[Other]\nKept = 1\n");
        using Host host = new Host(folder);
        // A default entry takes the old value; a set one keeps its own.
        Assert.False(MainConfig.canMovePanel.Value);
        // Panel Extra Width is already set to 50 in the current [Panel] section, so the old 99
        // from "[2 - Panel]" is ignored.
        Assert.Equal(50f, MainConfig.panelExtraWidth.Value);
        // An unreadable value is dropped.
        Assert.Equal(0f, MainConfig.panelPositionX.Value);
        // The highest section number wins.
        Assert.Equal(150, MainConfig.gridSize.Value);
        string text = ConfigText(host);
        // All the section header lines are joined, so a single numbered header left anywhere fails
        // the check.
        Assert.DoesNotContain(" - ", string.Join("", text.Split('\n').Where(l => l.StartsWith('['))));
        Assert.DoesNotContain("x1y", text);
        // An unrelated section survives with its entry; the expected text has a blank line after
        // the header.
        Assert.Contains("[Other]\n\nKept = 1\n", text);
    }

    [Fact]
    public void Enable_Plugin_off_leaves_the_games_menu_unpatched()
    {
        using Host host = new Host(FolderWith("[General Settings]\nEnable Plugin = false\n"));
        // The string is the plugin's Harmony id; no method may be patched under it.
        Assert.False(Harmony.HasAnyPatches("CyvaNix.BetterBuildMenu"));
        host.Execute("open");
        Transform content = host.World.BuildUi.m_pieceScrollRect.content;
        // The game's own buttons: one a piece, the repair piece among them.
        Assert.Equal(13, content.GetComponentsInChildren<BuildUiPieceButton>().Length);
        // The true argument counts inactive cells too, so not even a hidden PieceCell may exist.
        Assert.Empty(content.GetComponentsInChildren<PieceCell>(true));
        Assert.True(Window(host.World).Find("BetterBuildMenu Options") == null);
    }
}

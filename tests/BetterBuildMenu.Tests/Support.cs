/*
 * Shared helpers for the test classes: config folders and file text, and lookups of the build
 * menu's window, grid buttons, tooltip and info panel by hierarchy name. The grid helpers all go
 * through Shown, so they see only the active pooled buttons, ordered top row first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BetterBuildMenu.UI;
using Example;
using TMPro;
using UnityEngine;
using Xunit;

// The plugin, the game stand-in and the engine stand-in keep static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BetterBuildMenu.Tests;

internal static class Support
{
    public const string ConfigName = "CyvaNix.BetterBuildMenu.cfg";

    /// <summary>
    /// Returns a unique path under the temp folder; the folder itself is not created here.
    /// </summary>
    public static string Folder() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    // A config folder holding the given file text, for a Host to start on.
    public static string FolderWith(string text)
    {
        string folder = Folder();
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, ConfigName), text);
        return folder;
    }

    public static string ConfigText(Host host) => File.ReadAllText(host.Plugin.Config.ConfigFilePath);

    /// <summary>
    /// The build panel's window, found at bar/SelectionWindow under the menu.
    /// </summary>
    public static RectTransform Window(World world) => (RectTransform)world.BuildUi.transform.Find("bar/SelectionWindow");

    // The active grid buttons in grid order: by row from the top, then by column.
    public static List<BuildUiPieceButton> Shown(World world) => world.BuildUi.m_pieceScrollRect.content
        .GetComponentsInChildren<PieceCell>()
        .Select(cell => cell.GetComponent<BuildUiPieceButton>())
        .OrderBy(b => -((RectTransform)b.transform).anchoredPosition.y)
        .ThenBy(b => ((RectTransform)b.transform).anchoredPosition.x)
        .ToList();

    public static string[] Names(World world) => Shown(world).Select(b => b.Piece.name).ToArray();

    public static BuildUiPieceButton Button(World world, string piece) => Shown(world).Single(b => b.Piece.name == piece);

    /// <summary>
    /// The number of distinct x positions among shown buttons is the column count.
    /// </summary>
    public static int Columns(World world) => Shown(world).Select(b => ((RectTransform)b.transform).anchoredPosition.x).Distinct().Count();

    /// <summary>
    /// The cell size is read from the first shown button.
    /// </summary>
    public static Vector2 Cell(World world) => ((RectTransform)Shown(world)[0].transform).sizeDelta;

    public static Transform Tooltip(World world) => world.Canvas.transform.Find("BetterBuildMenu Tooltip");

    public static CanvasGroup InfoPanel(World world) => world.Hud.m_buildHud.transform.Find("SelectedInfo").GetComponent<CanvasGroup>();

    public static string Text(Transform transform, string path) => transform.Find(path).GetComponent<TMP_Text>().text;

    /// <summary>
    /// Passes when the two points are within 0.01 units of each other (squared distance under
    /// 1e-4).
    /// </summary>
    public static void Near(Vector2 expected, Vector2 actual) =>
        Assert.True((expected - actual).sqrMagnitude < 1e-4f, "expected " + expected + ", got " + actual);
}

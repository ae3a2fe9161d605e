/*
 * Checks tooltip placement near the screen edges and the colours of its requirement amounts, by
 * driving a Host with pointer, hover and frame commands. Requirements lists each active
 * requirement row as its amount text followed by a colour word.
 */
using System.Linq;
using Example;
using TMPro;
using UnityEngine;
using Xunit;
using static BetterBuildMenu.Tests.Support;

namespace BetterBuildMenu.Tests;

public class TooltipTests
{
    [Fact]
    public void Near_the_right_and_bottom_edges_the_tooltip_flips_left_and_up()
    {
        using Host host = new Host(Folder());
        host.Execute("open");
        host.Execute("hover 1");
        host.Execute("pointer 1800 60");
        RectTransform tooltip = (RectTransform)Tooltip(host.World);
        // Near the right and bottom edges, the pivot becomes bottom-right (1, 0) and the offset
        // flips to 24 left and 24 up.
        Near(new Vector2(1f, 0f), tooltip.pivot);
        Near(new Vector2(1800f - 960f - 24f, 60f - 540f + 24f), tooltip.anchoredPosition);
    }

    [Fact]
    public void Amounts_are_red_when_short_and_white_when_enough_or_free()
    {
        using Host host = new Host(Folder());
        World world = host.World;
        // Moves the workbench 500 units away, so its requirement stays unmet.
        world.Workbench.transform.position = new Vector3(500f, 0f, 0f);
        host.Execute("open");
        // The forge: 4 stone (4 held), 2 iron (none held), at a workbench (none in range).
        host.Execute("hover 12");
        Assert.Equal("4/4 white, 0/2 red, Workbench red", Requirements(world));
        world.ZoneSystem.SetGlobalKey("freebuild_forge");
        host.Execute("frame 20");
        // With the forge's freebuild key set, each amount shows only the needed count, in white.
        Assert.Equal("4 white, 2 white, Workbench red", Requirements(world));
    }

    static string Requirements(World world) => string.Join(", ", Tooltip(world).Find("Info/Requirements").Cast<Transform>()
        .Where(view => view.gameObject.activeSelf)
        .Select(view => view.Find("Amount").GetComponent<TMP_Text>())
        .Select(amount => amount.text + (amount.color == Color.red ? " red" : amount.color == Color.white ? " white" : " other")));
}

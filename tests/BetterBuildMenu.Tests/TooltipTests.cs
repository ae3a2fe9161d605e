using System.Linq;
using Example;
using TMPro;
using UnityEngine;
using Xunit;
using static BetterBuildMenu.Tests.Support;

namespace BetterBuildMenu.Tests;

public class TooltipTests
{
    [Theory]
    // Room to the right and below: the top-left corner 24 off the cursor.
    [InlineData(100, 1000, 0f, 1f)]
    // Near the right and bottom edges: flipped to the left and above.
    [InlineData(1800, 60, 1f, 0f)]
    public void The_tooltip_flips_to_stay_on_screen(int x, int y, float pivotX, float pivotY)
    {
        using Host host = new Host(Folder());
        host.Execute("open");
        host.Execute("hover 1");
        host.Execute("pointer " + x + " " + y);
        RectTransform tooltip = (RectTransform)Tooltip(host.World);
        Near(new Vector2(pivotX, pivotY), tooltip.pivot);
        Vector2 offset = new Vector2(pivotX == 0f ? 24f : -24f, pivotY == 1f ? -24f : 24f);
        Near(new Vector2(x - 960f, y - 540f) + offset, tooltip.anchoredPosition);
    }

    [Fact]
    public void Amounts_are_red_when_short_and_white_when_enough_or_free()
    {
        using Host host = new Host(Folder());
        World world = host.World;
        world.Workbench.transform.position = new Vector3(500f, 0f, 0f);
        host.Execute("open");
        // The forge: 4 stone (4 held), 2 iron (none held), at a workbench (none in range).
        host.Execute("hover 12");
        Assert.Equal("4/4 white, 0/2 red, Workbench red", Requirements(world));
        world.ZoneSystem.SetGlobalKey("freebuild_forge");
        host.Execute("frame 20");
        Assert.Equal("4 white, 2 white, Workbench red", Requirements(world));
    }

    static string Requirements(World world) => string.Join(", ", Tooltip(world).Find("Info/Requirements").Cast<Transform>()
        .Where(view => view.gameObject.activeSelf)
        .Select(view => view.Find("Amount").GetComponent<TMP_Text>())
        .Select(amount => amount.text + (amount.color == Color.red ? " red" : amount.color == Color.white ? " white" : " other")));
}

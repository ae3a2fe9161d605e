using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using Xunit;
using static BetterBuildMenu.Tests.Support;

namespace BetterBuildMenu.Tests;

// PieceSearchFilter over the world's pieces; the host's plugin binds the search mode.
public class SearchTests
{
    static string Search(World world, string term)
    {
        PieceSearchFilter.CurrentPieces.Clear();
        PieceSearchFilter.CurrentPieces.AddRange(world.Pieces.Values);
        PieceSearchFilter.ApplySearch(term);
        return Filtered();
    }

    static string Filtered() => string.Join(" ", PieceSearchFilter.FilteredPieces.Select(p => p.name));

    [Fact]
    public void Vanilla_search_neither_splits_the_words_nor_runs_names_together()
    {
        using Host host = new Host(Folder());
        MainConfig.searchMode.Value = MainConfig.SearchMode.Vanilla;
        // The text is one piece: its words are not looked for apart.
        Assert.Equal("", Search(host.World, "wood fence"));
        // The name and a material's name (iron) do not run together.
        Assert.Equal("", Search(host.World, "fenceiron"));
    }

    [Fact]
    public void Search_refines_the_last_result_while_the_term_grows()
    {
        using Host host = new Host(Folder());
        List<Piece> current = PieceSearchFilter.CurrentPieces;
        current.Clear();
        current.AddRange(host.World.Pieces.Values.Where(p => p.name != "wood_wall"));
        PieceSearchFilter.ApplySearch("wood wa");
        Assert.Equal("", Filtered());
        // A piece the last result lacks stays out while the term grows, and comes in on a new term.
        current.Add(host.World.Pieces["wood_wall"]);
        PieceSearchFilter.ApplySearch("wood wal");
        Assert.Equal("", Filtered());
        PieceSearchFilter.ApplySearch("wall");
        Assert.Equal("stone_wall wood_wall", Filtered());
    }
}

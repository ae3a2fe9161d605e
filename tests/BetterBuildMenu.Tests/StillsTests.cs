/*
 * Tests the PieceModels still cache directly on bare prefabs. The cases are: dropping the least
 * recently used still past 256 entries, remaking a still whose texture was released, and caching a
 * null still for a piece with no mesh. xUnit gives each test a new instance, whose constructor
 * clears the cache. Dispose clears the cache again and destroys the prefabs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace BetterBuildMenu.Tests;

// The stills cache of PieceModels, over pieces of one mesh each (or none).
public sealed class StillsTests : IDisposable
{
    /// <summary>
    /// Every drawn piece shares this mesh with unit-cube bounds.
    /// </summary>
    readonly Mesh mesh = new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one) };
    readonly List<GameObject> pieces = new List<GameObject>();

    public StillsTests() => PieceModels.Clear();

    public void Dispose()
    {
        PieceModels.Clear();
        pieces.ForEach(UnityEngine.Object.DestroyImmediate);
        Engine.RunFrame();
    }

    Piece NewPiece(string name, bool drawn = true)
    {
        GameObject prefab = new GameObject(name);
        pieces.Add(prefab);
        if (drawn)
        {
            prefab.AddComponent<MeshFilter>().sharedMesh = mesh;
            prefab.AddComponent<MeshRenderer>();
        }
        return prefab.AddComponent<Piece>();
    }

    [Fact]
    public void Past_256_stills_the_least_recently_used_is_dropped()
    {
        Piece[] all = Enumerable.Range(0, 257).Select(i => NewPiece("piece " + i)).ToArray();
        // Fills the cache to exactly 256.
        Texture[] stills = all.Take(256).Select(PieceModels.MakeStill).ToArray();
        // Showing the oldest makes the second oldest the least recently used.
        Assert.True(PieceModels.TryGetStill(all[0], out _));
        PieceModels.MakeStill(all[256]);
        // The 257th still evicts all[1] and releases its RenderTexture.
        Assert.False(PieceModels.TryGetStill(all[1], out _));
        Assert.False(((RenderTexture)stills[1]).IsCreated());
        Assert.Equal(256, all.Count(p => PieceModels.TryGetStill(p, out _)));
    }

    [Fact]
    public void A_lost_still_is_made_again()
    {
        Piece piece = NewPiece("lost");
        RenderTexture first = (RenderTexture)PieceModels.MakeStill(piece);
        first.Release();
        // A released texture counts as missing, so MakeStill draws a new one.
        Assert.False(PieceModels.TryGetStill(piece, out _));
        RenderTexture second = (RenderTexture)PieceModels.MakeStill(piece);
        Assert.NotSame(first, second);
        Assert.True(second.IsCreated());
    }

    [Fact]
    public void A_piece_with_nothing_to_draw_is_remembered()
    {
        Piece piece = NewPiece("empty", drawn: false);
        Assert.Null(PieceModels.MakeStill(piece));
        Assert.True(PieceModels.TryGetStill(piece, out Texture texture));
        // The piece is cached with a null still, so TryGetStill finds it.
        Assert.Null(texture);
    }
}

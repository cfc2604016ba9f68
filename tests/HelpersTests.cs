using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class HelpersTests
{
    [Theory]
    [InlineData("C40100")]
    [InlineData("8E1092")]
    [InlineData("FFFFFF")]
    [InlineData("000000")]
    public void HexToColorAndColorToHexAreInverse(string hex)
    {
        Assert.Equal(hex, ColorFunctions.ColorToHex(ColorFunctions.HexToColor(hex)));
    }

    [Fact]
    public void RequireThrowsNamingTheMissingComponentAndItsOwner()
    {
        EngineHost.Reset();
        var bare = new GameObject("Bare");

        var error = Assert.Throws<InvalidOperationException>(() => Require.Component<SpriteRenderer>(bare));

        Assert.Contains("SpriteRenderer", error.Message);
        Assert.Contains("Bare", error.Message);
    }

    [Fact]
    public void IntRangeRandomIncludesBothEnds()
    {
        EngineHost.Reset(7);
        var range = new IntRange(3, 4);
        var seen = new HashSet<int>();

        for (int i = 0; i < 200; i++)
        {
            seen.Add(range.Random());
        }

        Assert.Equal(new HashSet<int> { 3, 4 }, seen);
        Assert.Equal(1, new IntRange(1, 1).Random());
    }
}

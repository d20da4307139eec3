using System;
using DrainPlan;
using UnityEngine;
using Xunit;

public class ModelTests
{
    static StyleLibrary Library()
    {
        TestWorld.Minimal();
        return ScriptableObject.CreateInstance<StyleLibrary>();
    }

    [Fact]
    public void StyleLibrary_GivesEachStyleItsSizeColourSewerAndPlacement()
    {
        var lib = Library();

        var manhole = lib.GetStyle(DrainStyle.MH_Circle_Filled);
        Assert.Equal(PlacementType.Chamber, manhole.placementType);
        Assert.Equal(new Vector2(1200, 1200), manhole.styleSizeMM);

        var gully = lib.GetStyle(DrainStyle.Gully);
        Assert.Equal(PlacementType.Feature, gully.placementType);
        Assert.Equal(SewerType.Storm, gully.sewerType);

        var tank = lib.GetStyle(DrainStyle.SepticTank);
        Assert.Equal(PlacementType.Tank, tank.placementType);
        Assert.Equal(SewerType.Foul, tank.sewerType);
        Assert.Equal(new Vector2(2650, 1500), tank.styleSizeMM);

        Assert.Null(lib.GetStyle(DrainStyle.None));
    }

    [Fact]
    public void StyleLibrary_RefusesDataWithUnknownNamesBadColoursOrRepeats()
    {
        var lib = Library();
        string Entry(string style, string colour) =>
            $"{{\"drainStyle\":\"{style}\",\"sewerType\":\"Foul\",\"placementType\":\"Chamber\",\"styleColor\":\"{colour}\",\"styleSizeMM\":{{\"x\":100,\"y\":100}}}}";

        Assert.Throws<FormatException>(() => lib.LoadFromJson($"{{\"styles\":[{Entry("Manhole", "#000000")}]}}"));
        Assert.Throws<FormatException>(() => lib.LoadFromJson($"{{\"styles\":[{Entry("Gully", "black-ish")}]}}"));
        Assert.Throws<FormatException>(() => lib.LoadFromJson($"{{\"styles\":[{Entry("Gully", "#000000")},{Entry("Gully", "#FFFFFF")}]}}"));
        // a refused file leaves the library as it was
        Assert.Equal(new Vector2(450, 450), lib.GetStyle(DrainStyle.Gully).styleSizeMM);
    }

    [Fact]
    public void DrainStyleRules_ChambersAndTanksScaleButSymbolsAndPointsKeepTheirSize()
    {
        Assert.True(DrainStyleRules.AllowsScaling(DrainStyle.MH_Square_Filled));
        Assert.True(DrainStyleRules.AllowsScaling(DrainStyle.Soakaway));
        Assert.False(DrainStyleRules.AllowsScaling(DrainStyle.SVP));
        Assert.False(DrainStyleRules.AllowsScaling(DrainStyle.Point));
    }
}

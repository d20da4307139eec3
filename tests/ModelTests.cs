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
    public void DrainStyleRules_ChambersAndTanksScaleButSymbolsAndPointsKeepTheirSize()
    {
        Assert.True(DrainStyleRules.AllowsScaling(DrainStyle.MH_Square_Filled));
        Assert.True(DrainStyleRules.AllowsScaling(DrainStyle.Soakaway));
        Assert.False(DrainStyleRules.AllowsScaling(DrainStyle.SVP));
        Assert.False(DrainStyleRules.AllowsScaling(DrainStyle.Point));
    }
}

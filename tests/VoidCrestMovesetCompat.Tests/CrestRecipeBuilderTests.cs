/*
 * Checks how the recipe builder merges repeated input. A later Use for the same trimmed slot id
 * replaces the earlier feature, and Add keeps each trimmed id once. Blank slot or feature ids are
 * refused.
 */
using System;
using System.Linq;
using VoidCrestMovesetCompat.Framework.Experimental;
using Xunit;

namespace VoidCrestMovesetCompat.Tests;

public sealed class CrestRecipeBuilderTests
{
    [Fact]
    public void BuildKeepsOneFeaturePerSlotAndEachIdOnce()
    {
        CrestRecipe recipe = CrestRecipeBuilder.Create("recipe", "void")
            .Use(StandardCrestSlots.NormalAttack, "slash")
            .Use(" attack.normal ", "spin-slash")
            .Use(StandardCrestSlots.DashAttack, "spin-slash")
            .Add("silk-pulse")
            .Add(" silk-pulse ")
            .Add("spin-slash")
            .Build();

        // " attack.normal " is trimmed to the normal attack slot, so slash is replaced. spin-slash
        // may still fill a second slot and also appear as an additive.
        Assert.Equal("spin-slash", recipe.Slots[StandardCrestSlots.NormalAttack].FeatureId);
        Assert.Equal(new[] { "silk-pulse", "spin-slash" }, recipe.AdditiveFeatureIds);
        // GetAllFeatureIds lists the distinct ids from slots and additives, and slash no longer
        // appears. The test sorts the ids because their order is not asserted.
        Assert.Equal(
            new[] { "silk-pulse", "spin-slash" },
            recipe.GetAllFeatureIds().OrderBy(featureId => featureId, StringComparer.Ordinal));
    }

    [Fact]
    public void BlankSlotOrFeatureIdIsRefused()
    {
        CrestRecipeBuilder builder = CrestRecipeBuilder.Create("recipe", "void");

        Assert.Throws<ArgumentException>(() => builder.Use(" ", "slash"));
        Assert.Throws<ArgumentException>(() => builder.Use(StandardCrestSlots.NormalAttack, ""));
        Assert.Throws<ArgumentException>(() => builder.Add(" "));
    }
}

/*
 * Checks how the registry normalizes and stores descriptors. Ids and relation lists are trimmed,
 * and blank or unknown lookups either return false or throw depending on the method. A duplicate
 * id needs an explicit replace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VoidCrestMovesetCompat.Framework.Experimental;
using Xunit;

namespace VoidCrestMovesetCompat.Tests;

public sealed class CrestFeatureRegistryTests
{
    [Fact]
    public void RegisteredFeatureIsFoundUnderItsTrimmedIdWithNormalizedRelations()
    {
        CrestFeatureRegistry registry = new();
        registry.Register(new CrestFeatureDescriptor(
            " spin-slash ",
            "Spin Slash",
            CrestFeatureKind.Attack,
            "reaper",
            CrestTransferMode.Reference,
            dependencies: new[] { " b ", "a", "b", " ", "" },
            conflicts: new[] { "z", " y" }));
        registry.Register(new CrestFeatureDescriptor("dash", "Dash", CrestFeatureKind.Attack, "hunter", CrestTransferMode.Clone));

        Assert.True(registry.TryGet(" spin-slash", out CrestFeatureDescriptor found));
        Assert.Same(found, registry.GetRequired("spin-slash"));
        Assert.Equal("spin-slash", found.Id);
        // Dependencies " b ", "a", "b", " ", "" become a, b: entries are trimmed, blanks dropped,
        // duplicates merged and the rest sorted.
        Assert.Equal(new[] { "a", "b" }, found.Dependencies);
        Assert.Equal(new[] { "y", "z" }, found.Conflicts);
        // Features come back sorted by id rather than in registration order, since dash was
        // registered second.
        Assert.Equal(new[] { "dash", "spin-slash" }, registry.Features.Select(feature => feature.Id));
    }

    [Fact]
    public void RegisterRefusesADuplicateIdUnlessReplacing()
    {
        CrestFeatureRegistry registry = new();
        registry.Register(new CrestFeatureDescriptor("dash", "Dash", CrestFeatureKind.Attack, "hunter", CrestTransferMode.Clone));
        CrestFeatureDescriptor replacement = new("dash", "Dash II", CrestFeatureKind.Attack, "reaper", CrestTransferMode.Clone);

        // Without replace, a second registration under an existing id throws; with replace: true,
        // the new descriptor is returned for that id.
        Assert.Throws<InvalidOperationException>(() => registry.Register(replacement));
        registry.Register(replacement, replace: true);

        Assert.Same(replacement, registry.GetRequired("dash"));
    }

    [Fact]
    public void LookupOfABlankOrUnknownIdFails()
    {
        CrestFeatureRegistry registry = new();

        // TryGet returns false for blank, null and unknown ids, while GetRequired reports an
        // unknown id by throwing KeyNotFoundException.
        Assert.False(registry.TryGet(" ", out _));
        Assert.False(registry.TryGet(null, out _));
        Assert.False(registry.TryGet("missing", out _));
        Assert.Throws<KeyNotFoundException>(() => registry.GetRequired("missing"));
    }
}

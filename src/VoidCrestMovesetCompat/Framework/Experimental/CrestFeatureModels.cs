/*
 * Models a crest recipe: a host crest ID, named slots each filled by one feature ID, and extra
 * additive feature IDs. Callers fill a CrestRecipeBuilder, whose Build copies its state into an
 * immutable CrestRecipe. The recipe constructor is internal, so the builder is the public way in.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace VoidCrestMovesetCompat.Framework.Experimental;

/// <summary>
/// Both IDs are required and trimmed, so builder slot keys and registry lookups see the same
/// trimmed text.
/// </summary>
public sealed class CrestFeatureSelection
{
    public CrestFeatureSelection(string slotId, string featureId)
    {
        if (string.IsNullOrWhiteSpace(slotId))
        {
            throw new ArgumentException("A slot ID is required.", nameof(slotId));
        }

        if (string.IsNullOrWhiteSpace(featureId))
        {
            throw new ArgumentException("A feature ID is required.", nameof(featureId));
        }

        SlotId = slotId.Trim();
        FeatureId = featureId.Trim();
    }

    public string SlotId { get; }

    public string FeatureId { get; }
}

public sealed class CrestRecipe
{
    internal CrestRecipe(
        string id,
        string hostCrestId,
        IDictionary<string, CrestFeatureSelection> slots,
        IEnumerable<string> additiveFeatureIds)
    {
        Id = id;
        HostCrestId = hostCrestId;
        // Slots and additive IDs are copied, so later builder calls do not change a recipe already
        // built.
        Slots = new ReadOnlyDictionary<string, CrestFeatureSelection>(
            new Dictionary<string, CrestFeatureSelection>(slots, StringComparer.Ordinal));
        AdditiveFeatureIds = Array.AsReadOnly(additiveFeatureIds.Distinct(StringComparer.Ordinal)
            .OrderBy(value => value, StringComparer.Ordinal)
            .ToArray());
    }

    public string Id { get; }

    public string HostCrestId { get; }

    public IReadOnlyDictionary<string, CrestFeatureSelection> Slots { get; }

    public IReadOnlyCollection<string> AdditiveFeatureIds { get; }

    public IEnumerable<string> GetAllFeatureIds()
    {
        // Slot features come first, then additive ones, with duplicates dropped in that order. A
        // feature used in two slots and also added appears once.
        return Slots.Values.Select(selection => selection.FeatureId)
            .Concat(AdditiveFeatureIds)
            .Distinct(StringComparer.Ordinal);
    }
}

public sealed class CrestRecipeBuilder
{
    private readonly string id;
    private readonly string hostCrestId;
    private readonly Dictionary<string, CrestFeatureSelection> slots = new(StringComparer.Ordinal);
    private readonly HashSet<string> additiveFeatureIds = new(StringComparer.Ordinal);

    private CrestRecipeBuilder(string id, string hostCrestId)
    {
        this.id = RequireValue(id, nameof(id));
        this.hostCrestId = RequireValue(hostCrestId, nameof(hostCrestId));
    }

    public static CrestRecipeBuilder Create(string id, string hostCrestId)
    {
        return new CrestRecipeBuilder(id, hostCrestId);
    }

    public CrestRecipeBuilder Use(string slotId, string featureId)
    {
        CrestFeatureSelection selection = new(slotId, featureId);
        // Selections are keyed by the trimmed slot ID, so a second Use for the same slot replaces
        // the first; the last selection wins.
        slots[selection.SlotId] = selection;
        return this;
    }

    public CrestRecipeBuilder Add(string featureId)
    {
        // The ordinal set ignores repeats, and the recipe constructor sorts the IDs.
        additiveFeatureIds.Add(RequireValue(featureId, nameof(featureId)));
        return this;
    }

    public CrestRecipe Build()
    {
        // Build can be called again after more Use or Add calls, and each call yields an
        // independent recipe.
        return new CrestRecipe(id, hostCrestId, slots, additiveFeatureIds);
    }

    private static string RequireValue(string value, string parameterName)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException("A non-empty value is required.", parameterName);
        }

        return value.Trim();
    }
}

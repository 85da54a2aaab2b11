/*
 * Describes crest features and holds them in a registry keyed by ID. A feature has an ID, kind,
 * providing crest, transfer mode, flags, and dependency and conflict IDs. Descriptors normalize
 * their input once at construction, and the registry looks them up by trimmed, case-sensitive ID.
 * The recipe validator reads both.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VoidCrestMovesetCompat.Framework.Experimental;

public enum CrestFeatureKind
{
    Identity,
    Progression,
    Attack,
    Bind,
    Animation,
    Audio,
    Visual
}

public enum CrestTransferMode
{
    Reference,
    Clone
}

public sealed class CrestFeatureDescriptor
{
    public CrestFeatureDescriptor(
        string id,
        string displayName,
        CrestFeatureKind kind,
        string providerCrestId,
        CrestTransferMode transferMode,
        bool requiresFunctionalIdentity = false,
        bool requiresRuntimeState = false,
        bool lifecycleSensitive = false,
        IEnumerable<string>? dependencies = null,
        IEnumerable<string>? conflicts = null,
        string? evidence = null)
    {
        // Required strings are trimmed, so the registry key is always the trimmed Id. Blank or
        // null input throws ArgumentException.
        Id = RequireValue(id, nameof(id));
        DisplayName = RequireValue(displayName, nameof(displayName));
        Kind = kind;
        ProviderCrestId = RequireValue(providerCrestId, nameof(providerCrestId));
        TransferMode = transferMode;
        RequiresFunctionalIdentity = requiresFunctionalIdentity;
        RequiresRuntimeState = requiresRuntimeState;
        LifecycleSensitive = lifecycleSensitive;
        Dependencies = FreezeIds(dependencies);
        Conflicts = FreezeIds(conflicts);
        // Evidence is optional and becomes an empty string rather than null.
        Evidence = evidence?.Trim() ?? string.Empty;
    }

    public string Id { get; }

    public string DisplayName { get; }

    public CrestFeatureKind Kind { get; }

    public string ProviderCrestId { get; }

    public CrestTransferMode TransferMode { get; }

    public bool RequiresFunctionalIdentity { get; }

    public bool RequiresRuntimeState { get; }

    public bool LifecycleSensitive { get; }

    public IReadOnlyCollection<string> Dependencies { get; }

    public IReadOnlyCollection<string> Conflicts { get; }

    public string Evidence { get; }

    private static string RequireValue(string value, string parameterName)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException("A non-empty value is required.", parameterName);
        }

        return value.Trim();
    }

    /// <summary>
    /// Drops blank entries, then trims, de-duplicates and sorts the rest ordinally: [" b", "a",
    /// "b", ""] becomes ["a", "b"].
    /// </summary>
    private static IReadOnlyCollection<string> FreezeIds(IEnumerable<string>? values)
    {
        return Array.AsReadOnly((values ?? Array.Empty<string>())
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Select(value => value.Trim())
            .Distinct(StringComparer.Ordinal)
            .OrderBy(value => value, StringComparer.Ordinal)
            .ToArray());
    }
}

public sealed class CrestFeatureRegistry
{
    /// <summary>
    /// The comparer is ordinal, so IDs that differ only in case are distinct features.
    /// </summary>
    private readonly Dictionary<string, CrestFeatureDescriptor> features = new(StringComparer.Ordinal);

    /// <summary>
    /// Builds a new sorted snapshot on each access, so callers can enumerate it while registering
    /// more features.
    /// </summary>
    public IReadOnlyCollection<CrestFeatureDescriptor> Features =>
        Array.AsReadOnly(features.Values.OrderBy(feature => feature.Id, StringComparer.Ordinal).ToArray());

    public void Register(CrestFeatureDescriptor feature, bool replace = false)
    {
        if (feature is null)
        {
            throw new ArgumentNullException(nameof(feature));
        }

        // With replace set, an existing descriptor with the same ID is silently overwritten;
        // otherwise a duplicate ID throws.
        if (!replace && features.ContainsKey(feature.Id))
        {
            throw new InvalidOperationException($"Crest feature '{feature.Id}' is already registered.");
        }

        features[feature.Id] = feature;
    }

    public bool TryGet(string? featureId, out CrestFeatureDescriptor feature)
    {
        // A blank ID returns false with a null descriptor instead of throwing. Other IDs are
        // trimmed to match the trimmed keys, so " attack.x " finds "attack.x".
        if (string.IsNullOrWhiteSpace(featureId))
        {
            feature = null!;
            return false;
        }

        return features.TryGetValue(featureId.Trim(), out feature!);
    }

    public CrestFeatureDescriptor GetRequired(string featureId)
    {
        // Uses the same lookup as TryGet, but a missing or blank ID raises KeyNotFoundException
        // naming the ID as passed.
        if (!TryGet(featureId, out CrestFeatureDescriptor feature))
        {
            throw new KeyNotFoundException($"Crest feature '{featureId}' is not registered.");
        }

        return feature;
    }
}

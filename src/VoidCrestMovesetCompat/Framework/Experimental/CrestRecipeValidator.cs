/*
 * Checks a recipe against a feature registry and returns the problems found as a sorted list of
 * issues instead of throwing. Slot and additive features are first resolved through the registry;
 * unknown ones become errors and are left out of the later checks. The resolved set is then
 * checked for slot kinds, missing dependencies and conflicts. Notes are also added for features
 * that need identity adapters or lifecycle revalidation. A recipe is valid when no issue has Error
 * severity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VoidCrestMovesetCompat.Framework.Experimental;

public enum CrestRecipeIssueSeverity
{
    Information,
    Error
}

public sealed class CrestRecipeIssue
{
    public CrestRecipeIssue(
        CrestRecipeIssueSeverity severity,
        string code,
        string message,
        string? featureId = null)
    {
        Severity = severity;
        Code = code;
        Message = message;
        FeatureId = featureId;
    }

    public CrestRecipeIssueSeverity Severity { get; }

    public string Code { get; }

    public string Message { get; }

    public string? FeatureId { get; }
}

public sealed class CrestRecipeValidationResult
{
    internal CrestRecipeValidationResult(IEnumerable<CrestRecipeIssue> issues)
    {
        Issues = Array.AsReadOnly(issues.ToArray());
    }

    public IReadOnlyCollection<CrestRecipeIssue> Issues { get; }

    /// <summary>
    /// A result with only Information issues, or with no issues at all, still counts as valid.
    /// </summary>
    public bool IsValid => Issues.All(issue => issue.Severity != CrestRecipeIssueSeverity.Error);
}

public static class CrestRecipeValidator
{
    public static CrestRecipeValidationResult Validate(CrestRecipe recipe, CrestFeatureRegistry registry)
    {
        if (recipe is null)
        {
            throw new ArgumentNullException(nameof(recipe));
        }

        if (registry is null)
        {
            throw new ArgumentNullException(nameof(registry));
        }

        List<CrestRecipeIssue> issues = new();
        // Holds only registered features, keyed by ID, so a feature named in several places is
        // checked once below.
        Dictionary<string, CrestFeatureDescriptor> selected = new(StringComparer.Ordinal);

        foreach (CrestFeatureSelection selection in recipe.Slots.Values)
        {
            if (!registry.TryGet(selection.FeatureId, out CrestFeatureDescriptor descriptor))
            {
                issues.Add(new CrestRecipeIssue(
                    CrestRecipeIssueSeverity.Error,
                    "unknown-feature",
                    $"Slot '{selection.SlotId}' references unregistered feature '{selection.FeatureId}'.",
                    selection.FeatureId));
                // Skipping here keeps unknown features out of the dependency and conflict checks.
                continue;
            }

            selected[descriptor.Id] = descriptor;
            // Only standard slot IDs have an expected kind; a custom slot accepts any kind. For
            // example, a Visual feature in "attack.normal" reports slot-kind-mismatch.
            if (StandardCrestSlots.TryGetExpectedKind(selection.SlotId, out CrestFeatureKind expectedKind) &&
                descriptor.Kind != expectedKind)
            {
                issues.Add(new CrestRecipeIssue(
                    CrestRecipeIssueSeverity.Error,
                    "slot-kind-mismatch",
                    $"Slot '{selection.SlotId}' accepts {expectedKind} features, but '{descriptor.Id}' is {descriptor.Kind}.",
                    descriptor.Id));
            }
        }

        foreach (string additiveFeatureId in recipe.AdditiveFeatureIds)
        {
            if (!registry.TryGet(additiveFeatureId, out CrestFeatureDescriptor descriptor))
            {
                issues.Add(new CrestRecipeIssue(
                    CrestRecipeIssueSeverity.Error,
                    "unknown-feature",
                    $"Additive feature '{additiveFeatureId}' is not registered.",
                    additiveFeatureId));
                continue;
            }

            selected[descriptor.Id] = descriptor;
        }

        // A dependency counts as met only if it is both selected and registered. A selected but
        // unregistered dependency is reported both as unknown and as missing.
        HashSet<string> selectedIds = new(selected.Keys, StringComparer.Ordinal);
        foreach (CrestFeatureDescriptor descriptor in selected.Values)
        {
            foreach (string dependency in descriptor.Dependencies.Where(dependency => !selectedIds.Contains(dependency)))
            {
                issues.Add(new CrestRecipeIssue(
                    CrestRecipeIssueSeverity.Error,
                    "missing-dependency",
                    $"Feature '{descriptor.Id}' requires '{dependency}'.",
                    descriptor.Id));
            }

            // Each side reports its own conflict, so features A and B that list each other give
            // two issues.
            foreach (string conflict in descriptor.Conflicts.Where(selectedIds.Contains))
            {
                issues.Add(new CrestRecipeIssue(
                    CrestRecipeIssueSeverity.Error,
                    "feature-conflict",
                    $"Feature '{descriptor.Id}' conflicts with selected feature '{conflict}'.",
                    descriptor.Id));
            }

            // These notes have Information severity and never make the result invalid.
            if (descriptor.RequiresFunctionalIdentity)
            {
                issues.Add(new CrestRecipeIssue(
                    CrestRecipeIssueSeverity.Information,
                    "identity-proxy-required",
                    $"Feature '{descriptor.Id}' requires a scoped functional-identity adapter.",
                    descriptor.Id));
            }

            if (descriptor.LifecycleSensitive)
            {
                issues.Add(new CrestRecipeIssue(
                    CrestRecipeIssueSeverity.Information,
                    "lifecycle-management-required",
                    $"Feature '{descriptor.Id}' must be revalidated after crest-state resets and configuration updates.",
                    descriptor.Id));
            }
        }

        // Issues that match in severity, code, feature and message are merged, keeping the first.
        // Errors then sort before information notes because Error has the higher enum value,
        // followed by ordinal order of code and feature ID.
        return new CrestRecipeValidationResult(issues
            .GroupBy(issue => $"{issue.Severity}\0{issue.Code}\0{issue.FeatureId}\0{issue.Message}", StringComparer.Ordinal)
            .Select(group => group.First())
            .OrderByDescending(issue => issue.Severity)
            .ThenBy(issue => issue.Code, StringComparer.Ordinal)
            .ThenBy(issue => issue.FeatureId, StringComparer.Ordinal)
            .ToArray());
    }
}

/*
 * Checks the validator against a fixed registry of four features, rebuilt for each test in the
 * constructor. One feature needs a functional identity, one is lifecycle sensitive and depends on
 * slash, and one conflicts with slash. The tests show which recipe shapes produce each error code.
 * They also show that informational issues alone leave a recipe valid and that errors are listed
 * before information.
 */
using System;
using System.Linq;
using VoidCrestMovesetCompat.Framework.Experimental;
using Xunit;

namespace VoidCrestMovesetCompat.Tests;

public sealed class CrestRecipeValidatorTests
{
    private readonly CrestFeatureRegistry registry = new();

    public CrestRecipeValidatorTests()
    {
        registry.Register(new CrestFeatureDescriptor(
            "hunter-identity", "Hunter Identity", CrestFeatureKind.Identity, "hunter", CrestTransferMode.Reference,
            requiresFunctionalIdentity: true));
        registry.Register(new CrestFeatureDescriptor("slash", "Slash", CrestFeatureKind.Attack, "hunter", CrestTransferMode.Clone));
        registry.Register(new CrestFeatureDescriptor(
            "spin-slash", "Spin Slash", CrestFeatureKind.Attack, "reaper", CrestTransferMode.Clone,
            lifecycleSensitive: true, dependencies: new[] { "slash" }));
        registry.Register(new CrestFeatureDescriptor(
            "silk-bind", "Silk Bind", CrestFeatureKind.Bind, "witch", CrestTransferMode.Reference,
            conflicts: new[] { "slash" }));
    }

    [Fact]
    public void StandardSlotsKnowTheirKind()
    {
        // Standard slot ids map to an expected feature kind, while a custom slot id has none, so
        // no kind check applies there.
        Assert.True(StandardCrestSlots.TryGetExpectedKind(StandardCrestSlots.DashAttack, out CrestFeatureKind kind));
        Assert.Equal(CrestFeatureKind.Attack, kind);
        Assert.False(StandardCrestSlots.TryGetExpectedKind("custom.slot", out _));
    }

    [Fact]
    public void WellFormedRecipeIsValidAndCarriesInformation()
    {
        // This recipe passes because spin-slash's dependency on slash is met by an additive and
        // hunter-identity may sit in a custom slot. Using hunter-identity twice still yields a
        // single identity issue.
        CrestRecipe recipe = Recipe()
            .Use(StandardCrestSlots.Identity, "hunter-identity")
            .Use(StandardCrestSlots.NormalAttack, "spin-slash")
            .Use("custom.slot", "hunter-identity")
            .Add("slash")
            .Build();

        CrestRecipeValidationResult result = CrestRecipeValidator.Validate(recipe, registry);

        Assert.True(result.IsValid);
        Assert.Equal(
            new[] { "identity-proxy-required", "lifecycle-management-required" },
            result.Issues.Select(issue => issue.Code));
        Assert.All(result.Issues, issue => Assert.Equal(CrestRecipeIssueSeverity.Information, issue.Severity));
    }

    [Fact]
    public void EachErrorMakesTheRecipeInvalidAndComesFirst()
    {
        AssertInvalid("unknown-feature", Recipe().Use(StandardCrestSlots.NormalAttack, "ghost"));
        AssertInvalid("unknown-feature", Recipe().Add("ghost"));
        // The Bind slot expects a Bind feature, so the Attack-kind slash is a mismatch. On the
        // next line, silk-bind declares a conflict with slash, so using both is an error.
        AssertInvalid("slot-kind-mismatch", Recipe().Use(StandardCrestSlots.Bind, "slash"));
        AssertInvalid("feature-conflict", Recipe().Use(StandardCrestSlots.NormalAttack, "slash").Use(StandardCrestSlots.Bind, "silk-bind"));

        CrestRecipeValidationResult result = AssertInvalid(
            "missing-dependency",
            Recipe().Use(StandardCrestSlots.Identity, "hunter-identity").Use(StandardCrestSlots.DashAttack, "spin-slash"));
        // Without slash in the recipe, spin-slash's dependency fails. That error is listed ahead
        // of the two informational issues the same recipe raises.
        Assert.Equal(
            new[] { "missing-dependency", "identity-proxy-required", "lifecycle-management-required" },
            result.Issues.Select(issue => issue.Code));
    }

    [Fact]
    public void NullArgumentsAreRefused()
    {
        Assert.Throws<ArgumentNullException>(() => CrestRecipeValidator.Validate(null!, registry));
        Assert.Throws<ArgumentNullException>(() => CrestRecipeValidator.Validate(Recipe().Build(), null!));
    }

    private static CrestRecipeBuilder Recipe()
    {
        return CrestRecipeBuilder.Create("recipe", "void");
    }

    private CrestRecipeValidationResult AssertInvalid(string code, CrestRecipeBuilder builder)
    {
        CrestRecipeValidationResult result = CrestRecipeValidator.Validate(builder.Build(), registry);
        Assert.False(result.IsValid);
        // This uses Contains rather than an exact match, because other issues, including
        // information, can accompany the expected error.
        Assert.Contains(result.Issues, issue => issue.Code == code && issue.Severity == CrestRecipeIssueSeverity.Error);
        return result;
    }
}

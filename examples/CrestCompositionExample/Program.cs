/*
 * Walks one recipe end to end. Five features are registered, and a recipe picks four of them for
 * standard slots and adds a fifth. The validator's issues are then printed. Composition runs only
 * when validation passes. Each slot selection and each additive feature becomes a transaction step
 * that writes into the shared composed dictionary and can undo that write, and the final mapping
 * is printed after Execute.
 */
using System;
using System.Collections.Generic;
using VoidCrestMovesetCompat.Framework.Experimental;

namespace CrestCompositionExample;

public static class Program
{
    public static void Main()
    {
        // The validator resolves recipe ids against this registry, so every descriptor must be
        // registered before validation. reaper.spin depends on hunter.slash, which the recipe
        // provides through the normal attack slot.
        CrestFeatureRegistry registry = new();
        registry.Register(new CrestFeatureDescriptor(
            "hunter.identity", "Hunter Identity", CrestFeatureKind.Identity, "hunter", CrestTransferMode.Reference,
            requiresFunctionalIdentity: true));
        registry.Register(new CrestFeatureDescriptor(
            "hunter.slash", "Hunter Slash", CrestFeatureKind.Attack, "hunter", CrestTransferMode.Clone));
        registry.Register(new CrestFeatureDescriptor(
            "reaper.spin", "Reaper Spin", CrestFeatureKind.Attack, "reaper", CrestTransferMode.Clone,
            lifecycleSensitive: true, dependencies: new[] { "hunter.slash" }));
        registry.Register(new CrestFeatureDescriptor(
            "witch.bind", "Witch Bind", CrestFeatureKind.Bind, "witch", CrestTransferMode.Reference));
        registry.Register(new CrestFeatureDescriptor(
            "witch.aura", "Witch Aura", CrestFeatureKind.Visual, "witch", CrestTransferMode.Clone));

        CrestRecipe recipe = CrestRecipeBuilder.Create("void-hybrid", "void")
            .Use(StandardCrestSlots.Identity, "hunter.identity")
            .Use(StandardCrestSlots.NormalAttack, "hunter.slash")
            .Use(StandardCrestSlots.DashAttack, "reaper.spin")
            .Use(StandardCrestSlots.Bind, "witch.bind")
            .Add("witch.aura")
            .Build();

        // In the validator tests, the identity and lifecycle flags produce Information issues.
        // Those are printed here too, but they do not make a recipe invalid.
        CrestRecipeValidationResult validation = CrestRecipeValidator.Validate(recipe, registry);
        foreach (CrestRecipeIssue issue in validation.Issues)
        {
            Console.WriteLine($"[{issue.Severity}] {issue.Code}: {issue.Message}");
        }

        if (!validation.IsValid)
        {
            Console.WriteLine($"Recipe '{recipe.Id}' is invalid; nothing was composed.");
            return;
        }

        Dictionary<string, string> composed = new(StringComparer.Ordinal);
        CrestCompositionTransaction transaction = new(
            recipe.Id,
            new DelegateCrestDiagnosticSink(diagnosticEvent =>
                Console.WriteLine($"{diagnosticEvent.Severity} {diagnosticEvent.Category}: {diagnosticEvent.Message}")));

        foreach (CrestFeatureSelection selection in recipe.Slots.Values)
        {
            AddStep(transaction, composed, selection.SlotId, selection.FeatureId);
        }

        foreach (string featureId in recipe.AdditiveFeatureIds)
        {
            // The additive. prefix keeps additive entries from sharing a key with a slot id, so
            // one step cannot overwrite another step's entry or remove it on rollback.
            AddStep(transaction, composed, $"additive.{featureId}", featureId);
        }

        transaction.Execute();
        foreach (KeyValuePair<string, string> slot in composed)
        {
            Console.WriteLine($"{slot.Key} = {slot.Value}");
        }
    }

    private static void AddStep(
        CrestCompositionTransaction transaction,
        Dictionary<string, string> composed,
        string slotId,
        string featureId)
    {
        // The delegates capture this call's own slotId and featureId parameters. Rollback removes
        // the key, so steps that get undone leave no entry behind in composed.
        transaction.Add(new CrestTransactionStep(
            $"Compose {featureId} into {slotId}",
            () => composed[slotId] = featureId,
            () => composed.Remove(slotId),
            featureId));
    }
}

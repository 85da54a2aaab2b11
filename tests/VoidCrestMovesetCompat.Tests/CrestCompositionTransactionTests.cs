/*
 * Pins the transaction's contract with recording steps. A successful run applies steps in order
 * and emits diagnostics tagged with the operation id. A failing apply rolls back the failing step
 * and the earlier ones in reverse, collecting any rollback errors. An executed transaction accepts
 * no further calls. Steps append to the log field and the sink appends to events, so each test
 * reads both afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VoidCrestMovesetCompat.Framework.Experimental;
using Xunit;

namespace VoidCrestMovesetCompat.Tests;

public sealed class CrestCompositionTransactionTests
{
    private readonly List<string> log = new();
    private readonly List<CrestDiagnosticEvent> events = new();

    [Fact]
    public void StepsApplyInOrderAndDiagnosticsSeeTheCommit()
    {
        CrestCompositionTransaction transaction = new("op-1", new DelegateCrestDiagnosticSink(events.Add));
        transaction.Add(Step("a")).Add(Step("b"));

        transaction.Execute();

        Assert.Equal(new[] { "apply a", "apply b" }, log);
        // A run of two steps emits one opening transaction event, one apply event per step and a
        // committed event, each tagged with the operation id.
        Assert.Equal(
            new[] { "transaction", "transaction.apply", "transaction.apply", "transaction.committed" },
            events.Select(diagnosticEvent => diagnosticEvent.Category));
        Assert.All(events, diagnosticEvent => Assert.Equal("op-1", diagnosticEvent.OperationId));
    }

    [Fact]
    public void FailedStepRollsBackWithEarlierStepsInReverse()
    {
        InvalidOperationException applyFailure = new("boom");
        CrestTransactionStep failing = new("c", () => throw applyFailure, () => log.Add("rollback c"));
        CrestCompositionTransaction transaction = new("op-2", new DelegateCrestDiagnosticSink(events.Add));
        transaction
            .Add(Step("a"))
            .Add(new CrestTransactionStep("b", () => log.Add("apply b"), () => throw new Exception("stuck")))
            .Add(failing)
            .Add(Step("d"));

        CrestCompositionException exception = Assert.Throws<CrestCompositionException>(transaction.Execute);

        // Step c's rollback runs even though its own apply threw. b's throwing rollback does not
        // stop a's rollback, and d is never applied.
        Assert.Equal(new[] { "apply a", "apply b", "rollback c", "rollback a" }, log);
        Assert.Equal("op-2", exception.OperationId);
        Assert.Same(failing, exception.FailedStep);
        Assert.Same(applyFailure, exception.InnerException);
        // Rollback failures are wrapped, so the original exception sits one level down as
        // InnerException.
        Assert.Equal("stuck", Assert.Single(exception.RollbackExceptions).InnerException!.Message);
        CrestDiagnosticEvent failed = events.Single(diagnosticEvent => diagnosticEvent.Category == "transaction.failed");
        Assert.Equal("1", failed.Properties["rollbackErrorCount"]);
    }

    [Fact]
    public void ExecutedTransactionRefusesMoreWork()
    {
        CrestCompositionTransaction transaction = new();
        transaction.Execute();

        // An empty transaction still counts as executed, after which both Execute and Add throw.
        Assert.Throws<InvalidOperationException>(transaction.Execute);
        Assert.Throws<InvalidOperationException>(() => transaction.Add(Step("a")));
    }

    private CrestTransactionStep Step(string name)
    {
        return new CrestTransactionStep(name, () => log.Add($"apply {name}"), () => log.Add($"rollback {name}"));
    }
}

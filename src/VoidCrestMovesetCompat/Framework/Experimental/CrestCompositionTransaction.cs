/*
 * Runs an ordered list of named apply and rollback pairs as one all-or-nothing unit. Add queues
 * steps, and Execute applies them in insertion order. The first step whose Apply throws stops the
 * run, and every step tried so far, including that one, is rolled back newest first. A
 * CrestCompositionException then carries the original error as its inner exception, along with any
 * rollback errors. Each transaction executes at most once, and each stage is reported to an
 * optional diagnostic sink.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VoidCrestMovesetCompat.Framework.Experimental;

/// <summary>
/// Pairs an action with its undo, and both delegates are required. The name is trimmed, while
/// FeatureId is stored as given and only tags diagnostics.
/// </summary>
public sealed class CrestTransactionStep
{
    public CrestTransactionStep(
        string name,
        Action apply,
        Action rollback,
        string? featureId = null)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("A step name is required.", nameof(name));
        }

        Name = name.Trim();
        Apply = apply ?? throw new ArgumentNullException(nameof(apply));
        Rollback = rollback ?? throw new ArgumentNullException(nameof(rollback));
        FeatureId = featureId;
    }

    public string Name { get; }

    public string? FeatureId { get; }

    internal Action Apply { get; }

    internal Action Rollback { get; }
}

/// <summary>
/// Raised by Execute when a step fails. Its message counts rollback errors: two failed rollbacks
/// give "Rollback produced 2 additional error(s).", and none gives "Rollback completed."
/// </summary>
public sealed class CrestCompositionException : Exception
{
    internal CrestCompositionException(
        string operationId,
        CrestTransactionStep failedStep,
        Exception applyException,
        IReadOnlyCollection<Exception> rollbackExceptions)
        : base(CreateMessage(operationId, failedStep, rollbackExceptions), applyException)
    {
        OperationId = operationId;
        FailedStep = failedStep;
        RollbackExceptions = rollbackExceptions;
    }

    public string OperationId { get; }

    public CrestTransactionStep FailedStep { get; }

    public IReadOnlyCollection<Exception> RollbackExceptions { get; }

    private static string CreateMessage(
        string operationId,
        CrestTransactionStep failedStep,
        IReadOnlyCollection<Exception> rollbackExceptions)
    {
        string rollbackStatus = rollbackExceptions.Count == 0
            ? "Rollback completed."
            : $"Rollback produced {rollbackExceptions.Count} additional error(s).";

        return $"Crest composition operation '{operationId}' failed at '{failedStep.Name}'. {rollbackStatus}";
    }
}

public sealed class CrestCompositionTransaction
{
    private readonly ICrestDiagnosticSink diagnostics;
    private readonly List<CrestTransactionStep> steps = new();
    /// <summary>
    /// Set at the start of Execute, before any step runs. After any run, successful or failed, both
    /// Add and a second Execute throw, so a failed transaction cannot be retried.
    /// </summary>
    private bool executed;

    public CrestCompositionTransaction(string? operationId = null, ICrestDiagnosticSink? diagnostics = null)
    {
        // Without a usable ID, a fresh GUID in "N" format (32 hex digits, no hyphens) is used, so
        // events of one run still share an ID.
        OperationId = string.IsNullOrWhiteSpace(operationId) ? Guid.NewGuid().ToString("N") : operationId.Trim();
        this.diagnostics = diagnostics ?? NullCrestDiagnosticSink.Instance;
    }

    public string OperationId { get; }

    public IReadOnlyList<CrestTransactionStep> Steps => steps.AsReadOnly();

    public CrestCompositionTransaction Add(CrestTransactionStep step)
    {
        if (executed)
        {
            throw new InvalidOperationException("Steps cannot be added after the transaction has executed.");
        }

        steps.Add(step ?? throw new ArgumentNullException(nameof(step)));
        return this;
    }

    public void Execute()
    {
        if (executed)
        {
            throw new InvalidOperationException("A crest composition transaction can execute only once.");
        }

        executed = true;
        List<CrestTransactionStep> appliedSteps = new();
        diagnostics.Write(new CrestDiagnosticEvent(
            CrestDiagnosticSeverity.Information,
            "transaction",
            $"Beginning crest composition with {steps.Count} step(s).",
            OperationId));

        foreach (CrestTransactionStep step in steps)
        {
            // The step is recorded before Apply runs, so a step that throws part-way also gets its
            // own Rollback. Rollback actions must therefore cope with a partly applied or never
            // applied step. A throw from the trace write just above Apply is handled the same way.
            appliedSteps.Add(step);
            try
            {
                diagnostics.Write(new CrestDiagnosticEvent(
                    CrestDiagnosticSeverity.Trace,
                    "transaction.apply",
                    step.Name,
                    OperationId,
                    step.FeatureId));
                step.Apply();
            }
            catch (Exception exception)
            {
                // Rollback finishes before the failure event is written and the exception is
                // thrown. By the time the caller catches it, all attempted steps have been undone
                // or their errors collected.
                List<Exception> rollbackExceptions = RollBack(appliedSteps);
                diagnostics.Write(new CrestDiagnosticEvent(
                    CrestDiagnosticSeverity.Error,
                    "transaction.failed",
                    $"Composition failed at '{step.Name}'.",
                    OperationId,
                    step.FeatureId,
                    exception,
                    new Dictionary<string, string>(StringComparer.Ordinal)
                    {
                        ["rollbackErrorCount"] = rollbackExceptions.Count.ToString()
                    }));
                throw new CrestCompositionException(OperationId, step, exception, Array.AsReadOnly(rollbackExceptions.ToArray()));
            }
        }

        diagnostics.Write(new CrestDiagnosticEvent(
            CrestDiagnosticSeverity.Information,
            "transaction.committed",
            "Crest composition committed.",
            OperationId));
    }

    private List<Exception> RollBack(IEnumerable<CrestTransactionStep> attemptedSteps)
    {
        List<Exception> rollbackExceptions = new();
        // Rolls back newest first: with steps A, B and C where C fails, rollbacks run C, B, then
        // A.
        foreach (CrestTransactionStep step in attemptedSteps.Reverse())
        {
            try
            {
                diagnostics.Write(new CrestDiagnosticEvent(
                    CrestDiagnosticSeverity.Trace,
                    "transaction.rollback",
                    step.Name,
                    OperationId,
                    step.FeatureId));
                step.Rollback();
            }
            catch (Exception rollbackException)
            {
                rollbackExceptions.Add(new InvalidOperationException(
                    $"Rollback failed for crest transaction step '{step.Name}'.",
                    rollbackException));
            }
        }

        return rollbackExceptions;
    }
}

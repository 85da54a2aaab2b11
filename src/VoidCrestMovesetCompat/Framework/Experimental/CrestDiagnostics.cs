/*
 * Defines diagnostic events and two sinks: one discards every event, and the other forwards each
 * event to a caller-supplied delegate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VoidCrestMovesetCompat.Framework.Experimental;

/// <summary>
/// Declared lowest to highest, so numeric comparison orders Trace below Information below Error.
/// </summary>
public enum CrestDiagnosticSeverity
{
    Trace,
    Information,
    Error
}

public interface ICrestDiagnosticSink
{
    void Write(CrestDiagnosticEvent diagnosticEvent);
}

public sealed class CrestDiagnosticEvent
{
    public CrestDiagnosticEvent(
        CrestDiagnosticSeverity severity,
        string category,
        string message,
        string? operationId = null,
        string? featureId = null,
        Exception? exception = null,
        IDictionary<string, string>? properties = null)
    {
        Severity = severity;
        Category = category;
        Message = message;
        OperationId = operationId;
        FeatureId = featureId;
        Exception = exception;
        // Properties are copied into a new ordinal, read-only dictionary, so later changes to the
        // caller's dictionary do not reach the event. Null gives an empty dictionary, never null.
        Properties = new ReadOnlyDictionary<string, string>(
            properties is null
                ? new Dictionary<string, string>(StringComparer.Ordinal)
                : new Dictionary<string, string>(properties, StringComparer.Ordinal));
    }

    /// <summary>
    /// Stamped in UTC when the event is constructed, not when a sink writes it.
    /// </summary>
    public DateTimeOffset Timestamp { get; } = DateTimeOffset.UtcNow;

    public CrestDiagnosticSeverity Severity { get; }

    public string Category { get; }

    public string Message { get; }

    public string? OperationId { get; }

    public string? FeatureId { get; }

    public Exception? Exception { get; }

    public IReadOnlyDictionary<string, string> Properties { get; }
}

public sealed class NullCrestDiagnosticSink : ICrestDiagnosticSink
{
    /// <summary>
    /// A shared singleton: the private constructor prevents other instances, and Write ignores
    /// every event.
    /// </summary>
    public static NullCrestDiagnosticSink Instance { get; } = new();

    private NullCrestDiagnosticSink()
    {
    }

    public void Write(CrestDiagnosticEvent diagnosticEvent)
    {
    }
}

public sealed class DelegateCrestDiagnosticSink : ICrestDiagnosticSink
{
    private readonly Action<CrestDiagnosticEvent> writer;

    public DelegateCrestDiagnosticSink(Action<CrestDiagnosticEvent> writer)
    {
        this.writer = writer ?? throw new ArgumentNullException(nameof(writer));
    }

    /// <summary>
    /// Calls the delegate on the caller's thread without catching, so an exception it throws
    /// propagates out of Write.
    /// </summary>
    public void Write(CrestDiagnosticEvent diagnosticEvent)
    {
        writer(diagnosticEvent);
    }
}

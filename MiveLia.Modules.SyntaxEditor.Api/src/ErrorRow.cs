/*
 * Represents one parse diagnostic as an immutable row tied to the document it came from, holding
 * its classification key and description, message, severity and text range. The second constructor
 * builds a row straight from parser output by copying an IParseError's fields and mapping its
 * level onto the logger's Severity.
 */
using System;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Parsing;
using MiveLia.Shell.Api.Document;
using Brirotra.Logger;

namespace MiveLia.Modules.SyntaxEditor.Api;

public class ErrorRow(
    string classificationKey,
    string classificationDescription,
    string errorDescription,
    Severity severity,
    TextPositionRange positionRange,
    IDocument document)
{
    public string ClassificationKey { get; } = classificationKey;
    public string ClassificationDescription { get; } = classificationDescription;
    public string ErrorDescription { get; } = errorDescription;
    public Severity Severity { get; } = severity;
    public TextPositionRange PositionRange { get; } = positionRange;
    public IDocument Document { get; } = document;

    /// <summary>
    /// Info, Warning and Error map one to one; any other level value throws
    /// ArgumentOutOfRangeException, so no row is created for it.
    /// </summary>
    public ErrorRow(IDocument document, IParseError parseError)
        : this(parseError.ClassificationType.Key,
               parseError.ClassificationType.Description,
               parseError.Description,
               parseError.Level switch
               {
                   ParseErrorLevel.Info => Severity.Info,
                   ParseErrorLevel.Warning => Severity.Warn,
                   ParseErrorLevel.Error => Severity.Error,
                   _ => throw new ArgumentOutOfRangeException()
               },
               parseError.PositionRange,
               document)
    {
    }

}

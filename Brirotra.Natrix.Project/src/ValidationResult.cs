/*
 * Collects error and warning messages. Both lists start empty, and callers append to them.
 */
using System.Collections.Generic;

namespace Brirotra.Natrix.Project;

public class ValidationResult
{
    public List<string> Errors { get; }
    public List<string> Warnings { get; }

    public ValidationResult()
    {
        Errors = [];
        Warnings = [];
    }
}

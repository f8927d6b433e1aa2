/*
 * Flag set of problems found in a labeled database, with each tag on its own bit so that several
 * tags combine in one value. Bits 1 to 21 are used and bit 0 stays free. Masking a value with
 * ~Warnings keeps only the tags outside the mask, so NoClasses | NoSessions reduces to None.
 */
using System;

namespace Brirotra.Natrix.Project
{
    [Flags]
    public enum LabeledDatabaseTags
    {
        None                            = 0 << 0,
        SessionNameNotUnique            = 1 << 1,
        SessionDataFileNotUnique        = 1 << 2,
        SessionLabelFileNotUnique       = 1 << 3,
        SessionSameNameDifferentDataFiles = 1 << 4,
        SessionOverlappingSameName      = 1 << 5,
        ClassMapMissingClasses          = 1 << 6,
        SymbolMapExtraSymbols           = 1 << 7,
        ClassMapIdNotConsecutive        = 1 << 8,
        SessionTags                     = 1 << 9,
        AllClassesAreNotPresentInAllSets = 1 << 10,
        NoDataSets                      = 1 << 11,
        NoClasses                       = 1 << 12,
        NoSessions                      = 1 << 13,
        CriticalError                   = 1 << 14,
        DimensionalityError             = 1 << 15,
        SetMustBeComplete               = 1 << 16,
        SetMayNotContainAnyLabels       = 1 << 17,
        SetMustBeEmpty                  = 1 << 18,
        /// <summary>
        /// Declared ahead of SetMayNotBeEmpty but holds the higher bit 20. Only the values matter,
        /// not the declaration order.
        /// </summary>
        SetMustContainExactlyOneSymbol  = 1 << 20,
        SetMayNotBeEmpty                = 1 << 19,
        LabelDataShapeError             = 1 << 21,
        // Mask: the tags reported as warnings (or not at all), which do not make a database critical
        Warnings = SymbolMapExtraSymbols | SessionTags | NoDataSets | NoClasses | NoSessions | SetMustBeComplete | SetMustContainExactlyOneSymbol,
    }
}

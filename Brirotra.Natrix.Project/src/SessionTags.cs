/*
 * Flag set of problems found in one session, backed by long. Label file tags use bits 0 to 6, data
 * file tags bits 10 to 16, and later tags bits 17 to 20. AnyWarning gathers five non-critical
 * tags. The literals are int shifts, so a bit past 30 needs a long literal such as 1L << 31.
 */
using System;

namespace Brirotra.Natrix.Project
{
    [Flags]
    public enum SessionTags : long
    {
        None = 0,

        // Label file

        LabelsIoError = 1 << 0,

        LabelsMissing = 1 << 1,

        LabelsUnsorted = 1 << 2,

        LabelsInvalidLength = 1 << 3,

        LabelsOverlapping = 1 << 4,

        LabelsInvalidSymbol = 1 << 5,

        LabelsPartialOutsideData = 1 << 6,

        // Data file

        DataIoError = 1 << 10,

        DataInconsistentShape = 1 << 11,

        DataEmpty = 1 << 12,

        DataUnsorted = 1 << 13,

        DataTimestampsNotUnique = 1 << 14,

        FrequencyNotConsistentWarning = 1 << 15,

        FrequencyNotConsistentError = 1 << 16,

        // Track

        DataTrackMissing = 1 << 17,

        LabelTrackMissing = 1 << 18,

        // Other

        DataTimestampsNotUniqueAsFloat32 = 1 << 19,

        LabelDataInconsistentShape = 1 << 20,

        // Mask: the tags reported as warnings, which do not make a database critical

        AnyWarning = LabelsMissing | LabelsUnsorted | FrequencyNotConsistentWarning | DataTrackMissing | LabelTrackMissing,
    }
}

/*
 * Defines the two choice enums used by label generation settings and the interface that exposes
 * those settings. The Description attributes hold the display text for each enum value. Only the
 * source label track and the grow/shrink direction can be set through the interface.
 */
using System;
using System.ComponentModel;
using Brirotra.Natrix.DatabaseControls.ViewModels.SessionSelection;
using MiveLia.Modules.Timeline.Api;

namespace Brirotra.Natrix.DatabaseControls.Controls.LabelGeneration
{

    public enum LabelGenerationMethod
    {
        [Description("From Existing Label Track")]
        FromExistingLabelTrack,
        /// <summary>
        /// Shown as "ML Assisted", which differs from the member name.
        /// </summary>
        [Description("ML Assisted")]
        ModelAssisted
    }

    public enum GrowShrinkDirection
    {
        [Description("Start")]
        Start,
        /// <summary>
        /// Its display text is the shorter "Both".
        /// </summary>
        [Description("Both")]
        BothDirections,
        [Description("End")]
        End
    }

    public interface ILabelGenerationConfigurationViewModel
    {
        LabelGenerationMethod SelectedLabelGenerationMethod { get; }

        string SelectedSourceLabelTrack { get; set; }

        string LocalProjectDir { get; }

        string ModelFilePath { get; }

        bool ShouldOverwriteExistingLabelTrack { get; }

        string LabelTrackToOverwrite { get; }

        string TargetTrackName { get; }

        string TargetTrackFileName { get; }

        ConfidenceDisplays SelectedDisplay { get; }

        double MinLabelLength { get; }

        double MaxLabelLength { get; }

        GrowShrinkDirection SelectedGrowShrinkDirection { get; set; }

        double Threshold { get; }

        TimeSpan Offset { get; }

        /// <summary>
        /// Returns a single bool covering all settings.
        /// </summary>
        bool ValidateAll();
    }
}

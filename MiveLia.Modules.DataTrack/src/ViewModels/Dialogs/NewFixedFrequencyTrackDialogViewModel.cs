/*
 * Sets up the shared track-creation dialog for fixed-frequency tracks. If the chosen payload is an
 * existing WAV file, NAudio reads its sample rate and the Frequency field is locked to that value.
 * For other files the user types the frequency in. The check runs from the base PayloadFile setter
 * through the PreviewPayload override.
 */
using MiveLia.Shell.Api.Services;
using MiveLia.Track.Context;
using NAudio.Wave;
using System.IO;

namespace MiveLia.Modules.DataTrack.ViewModels.Dialogs
{
    internal class NewFixedFrequencyTrackDialogViewModel : CreateNewDataTrackViewModelBase
    {
        private double _frequency;
        private bool _frequencyIsEditable;

        public NewFixedFrequencyTrackDialogViewModel(ISystemDialogService dialogService) : base(dialogService)
        {
            Title = "Add New Fixed Frequency Track";
            FrequencyIsEditable = true;
        }

        public bool FrequencyIsEditable
        {
            get => _frequencyIsEditable;
            set => SetProperty(ref _frequencyIsEditable, value);
        }

        public override double Frequency
        {
            get => _frequency;
            set => SetProperty(ref _frequency, value);
        }

        /// <summary>
        /// Default extension added to the payload name derived from the track name.
        /// </summary>
        public override string PayloadFileExtension => ".data";

        public override string PayloadFileFilter => "Data file (*.csv;*.data;*.wav;*.npy)|*.csv;*.data;*.wav;*.npy";

        protected override void OnAcceptDialog()
        {
            OnAcceptDialog(TimeCodedType.FixedFrequency);
        }

        protected override void PreviewPayload()
        {
            base.PreviewPayload();

            // InfoMessage == null with a non-null path means the base found the file, so
            // _fullPayloadFilePath is current.
            if (Path.GetExtension(PayloadFile)?.ToLower() == ".wav" && InfoMessage == null && _fullPayloadFilePath != null)
            {
                // For a 48000 Hz file, Frequency becomes 48000 and the field becomes read-only.
                FrequencyIsEditable = false;
                using (var reader = new WaveFileReader(_fullPayloadFilePath))
                {
                    Frequency = reader.WaveFormat.SampleRate;
                    reader.Close();
                }
            }
            else
            {
                // Any other or missing file makes the field editable again but keeps the last
                // frequency.
                FrequencyIsEditable = true;
            }
        }
    }
}

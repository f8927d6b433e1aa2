/*
 * Translates unit identifiers found in older files into current ones, using a fixed table that the
 * static constructor builds once. ReplaceLegacyKey returns the mapped id for a known name and
 * returns the name unchanged otherwise, so ids that are already current pass straight through.
 * Keys are compared case-sensitively, because the dictionary uses the default string comparer.
 */
using System;
using System.Collections.Generic;

namespace Drarelix.Viper
{
    public static class LegacyUnitIdMap
    {
        /// <summary>
        /// Written only in the static constructor; after that the class only reads it.
        /// </summary>
        private static readonly Dictionary<string, string> Map;

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so adding a key twice makes the type fail to
        /// initialise, and every later use of LegacyUnitIdMap then throws
        /// TypeInitializationException.
        /// </summary>
        static LegacyUnitIdMap()
        {

            Map = new Dictionary<string, string>();

            // Base
            Map.Add("Core.Base.Clear", "Drarelix.Units.Base.Clear");
            Map.Add("Core.Base.Copy", "Drarelix.Units.Base.Copy");

            // File I/O
            Map.Add("Core.FileFormats.CsvFileReader", "Drarelix.Units.Io.CsvFileReader");

            // Sensors
            Map.Add("Core.Sensors.Microphone", "Drarelix.Units.Io.Microphone");
            Map.Add("Core.Sensors.BrirotraSerialCapture", "Drarelix.Units.Io.BrirotraSerialCapture");
            Map.Add("Core.Sensors.SerialCapture", "Drarelix.Units.Io.SerialCapture");
            Map.Add("Core.FileFormats.WaveFileReader", "Drarelix.Units.Io.WaveFileReader");

            // Math
            Map.Add("Core.Math.Add", "Drarelix.Units.Math.Add");
            // Renames are not just prefix swaps: AddI becomes AddConstant and SubIR becomes
            // SubFromConstant, so every entry has to be listed explicitly.
            Map.Add("Core.Math.AddI", "Drarelix.Units.Math.AddConstant");
            Map.Add("Core.Math.Argmax", "Drarelix.Units.Math.Argmax");
            Map.Add("Core.Math.Average", "Drarelix.Units.Math.Average");
            Map.Add("Core.Math.Clip", "Drarelix.Units.Math.Clip");
            Map.Add("Core.Math.Div", "Drarelix.Units.Math.Div");
            Map.Add("Core.Math.DotT", "Drarelix.Units.Math.DotT");
            Map.Add("Core.Math.Index", "Drarelix.Units.Math.Take");
            Map.Add("Core.Math.Log", "Drarelix.Units.Math.Log");
            Map.Add("Core.Math.Max", "Drarelix.Units.Math.Max");
            Map.Add("Core.Math.Mul", "Drarelix.Units.Math.Mul");
            Map.Add("Core.Math.Norm", "Drarelix.Units.Math.Norm");
            Map.Add("Core.Math.Pow", "Drarelix.Units.Math.Pow");
            Map.Add("Core.Math.Prod", "Drarelix.Units.Math.Prod");
            Map.Add("Core.Math.Reshape", "Drarelix.Units.Math.Reshape");
            Map.Add("Core.Math.Scale", "Drarelix.Units.Math.Scale");
            Map.Add("Core.Math.Sub", "Drarelix.Units.Math.Sub");
            Map.Add("Core.Math.SubIR", "Drarelix.Units.Math.SubFromConstant");
            Map.Add("Core.Math.Sum", "Drarelix.Units.Math.Sum");

            // Math
            Map.Add("Core.Math.Fft.ComplexFft", "Drarelix.Units.Signal.Fft");
            // The Fft and window units move from the Math group to Signal, and ComplexFft drops
            // its prefix to become plain Fft.
            Map.Add("Core.Math.Fft.Dct", "Drarelix.Units.Signal.Dct");
            Map.Add("Core.Math.Fft.RealFft", "Drarelix.Units.Signal.RealFft");
            Map.Add("Core.Math.Fft.FftShift", "Drarelix.Units.Signal.FftShift");
            Map.Add("Core.Math.Hamming", "Drarelix.Units.Signal.Hamming");
            Map.Add("Core.Math.Hann", "Drarelix.Units.Signal.Hann");

            // Signal
            Map.Add("Core.Signal.MelFilterbank", "Drarelix.Units.Signal.MelFilterbank");
            Map.Add("Core.Signal.PowToDb", "Drarelix.Units.Signal.PowToDb");

            // Signal
            Map.Add("Core.Queues.SlidingWindow", "Drarelix.Units.Signal.SlidingWindow");
            // Sources from the Queues, Math and Packages groups all land in Signal, so the target
            // namespace cannot be inferred from the old prefix; SpeechAudio is also renamed to
            // MelSpectrogram.
            Map.Add("Core.Math.SubAvg", "Drarelix.Units.Signal.SubAvg");
            Map.Add("Core.Packages.ContextualWindow", "Drarelix.Units.Signal.ContextualWindow");
            Map.Add("Core.Packages.SpeechAudio", "Drarelix.Units.Signal.MelSpectrogram");

            // Layers
            Map.Add("Core.Layers.Activation", "Drarelix.Units.TensorFlow.Layers.Activation");
            Map.Add("Core.Layers.AveragePool1D", "Drarelix.Units.TensorFlow.Layers.AveragePool1D");
            Map.Add("Core.Layers.AveragePool2D", "Drarelix.Units.TensorFlow.Layers.AveragePool2D");
            Map.Add("Core.Layers.BatchNormalization", "Drarelix.Units.TensorFlow.Layers.BatchNormalization");
            // Layer names are shortened, as in Convolution1D to Conv1D, and acronyms are recased,
            // as in GRU to Gru and LSTM to Lstm, all under TensorFlow.Layers.
            Map.Add("Core.Layers.Convolution1D", "Drarelix.Units.TensorFlow.Layers.Conv1D");
            Map.Add("Core.Layers.Convolution1DTranspose", "Drarelix.Units.TensorFlow.Layers.Conv1DTranspose");
            Map.Add("Core.Layers.Convolution2D", "Drarelix.Units.TensorFlow.Layers.Conv2D");
            Map.Add("Core.Layers.Dense", "Drarelix.Units.TensorFlow.Layers.Dense");
            Map.Add("Core.Layers.Dropout", "Drarelix.Units.TensorFlow.Layers.Dropout");
            Map.Add("Core.Layers.Flatten", "Drarelix.Units.TensorFlow.Layers.Flatten");
            Map.Add("Core.Layers.GlobalAveragePool1D", "Drarelix.Units.TensorFlow.Layers.GlobalAveragePool1D");
            Map.Add("Core.Layers.GlobalAveragePool2D", "Drarelix.Units.TensorFlow.Layers.GlobalAveragePool2D");
            Map.Add("Core.Layers.GlobalMaxPool1D", "Drarelix.Units.TensorFlow.Layers.GlobalMaxPool1D");
            Map.Add("Core.Layers.GRU", "Drarelix.Units.TensorFlow.Layers.Gru");
            Map.Add("Core.Layers.Input", "Drarelix.Units.TensorFlow.Layers.Input");
            Map.Add("Core.Layers.LeakyRelu", "Drarelix.Units.TensorFlow.Layers.LeakyRelu");
            Map.Add("Core.Layers.LSTM", "Drarelix.Units.TensorFlow.Layers.Lstm");
            Map.Add("Core.Layers.MaxPool1D", "Drarelix.Units.TensorFlow.Layers.MaxPool1D");
            Map.Add("Core.Layers.MaxPool2D", "Drarelix.Units.TensorFlow.Layers.MaxPool2D");
            Map.Add("Core.Layers.Rescaling", "Drarelix.Units.TensorFlow.Layers.Rescaling");
            Map.Add("Core.Layers.Reshape", "Drarelix.Units.TensorFlow.Layers.Reshape");
            Map.Add("Core.Layers.TimeDistributed", "Drarelix.Units.TensorFlow.Layers.TimeDistributed");

            // The old Keras key and a key already under the Drarelix.Units prefix both collapse to
            // the same target, so keys with the new prefix can also be remapped.
            Map.Add("Core.Keras.KerasModel", "Drarelix.Units.KerasModel");
            Map.Add("Drarelix.Units.TensorFlow.KerasModel", "Drarelix.Units.KerasModel");

            // MiveLia.Track
            Map.Add("Core.Plots.LineChart", "MiveLia.Modules.DataTrack");
            // Chart and track units map outside the Drarelix.Units namespace, to module ids.
            Map.Add("Core.Tracks.LabelTrack", "MiveLia.Modules.LabelTrack");

            // Lookups take a single step and do not chain, so "Core.Math.Index" is mapped straight
            // to "Take" and not through "Drarelix.Units.Math.Index". To carry old files to the latest
            // name, map every key straight to its final target.
            Map.Add("Drarelix.Units.Math.Index", "Drarelix.Units.Math.Take");

        }
        /// <summary>
        /// For example, "Core.Math.AddI" yields "Drarelix.Units.Math.AddConstant", while an
        /// unmapped or already current id comes back unchanged. A null name makes TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        public static string ReplaceLegacyKey(string name)
        {
            if (Map.TryGetValue(name, out var id))
            {
                return id;
            }
            return name;
        }
    }
}

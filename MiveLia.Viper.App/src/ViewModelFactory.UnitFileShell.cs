/*
 * Builds the shell view model for one unit file from the factory's state stream and formats
 * tensors as short text labels. The state is narrowed with SelectNotNullDistinct to the project
 * containing the path and then to that project's unit. Each status flag is a separate Select over
 * the project stream, so it is recomputed on every project emission. FormatTensor is static and
 * reads no factory state.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;
using Brirotra;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using Drarelix.Viper.Model.HardwareDevices.Cameras;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using MiveLia.Viper.ViewModels.Shell;

namespace MiveLia.Viper.App
{
    public partial class ViewModelFactory
    {
        public UnitFileShellViewModel CreateUnitFileShellViewModel(FileSystemPath path)
        {
            // The project that holds the unit file; its state flags are read by path.
            var projectObservable = this._state.SelectNotNullDistinct(s => s.FindProjectContainingPath(path));
            // The unit stream is derived from the project stream, so it follows the same project
            // filtering.
            var unitObservable = projectObservable.SelectNotNullDistinct(p => p.FindProjectUnit(path));

            // A missing entry or any state other than LoadError yields a null message.
            var loadError = projectObservable.Select(p => (p.ProjectUnitFileStates.GetValueOrDefault(path) as UnitFileState.LoadError)?.Message);
            var isEntryPoint = projectObservable.Select(p => p.IsUnitEntryPoint(path));
            var isUnused = projectObservable.Select(p => p.IsUnitUnused(path));
            var hasValidationErrors = projectObservable.Select(p => p.DoesUnitHaveErrors(path));
            var canStart = projectObservable.Select(p => p.CanStartUnit(path));
            var isModified = projectObservable.Select(p => p.IsUnitModified(path));
            var isDuplicate = projectObservable.Select(p => p.DoesUnitHaveDuplicateId(path));

            return new UnitFileShellViewModel(
                path,
                unitObservable,
                loadError,
                isEntryPoint,
                isUnused,
                hasValidationErrors,
                canStart,
                isModified,
                isDuplicate,
                this._dispatch);
        }

        /// <summary>
        /// Builds shape, optional frequency, then a value-type suffix, in that order.
        /// </summary>
        internal static string FormatTensor(ITensor tensor)
        {
            // The tilde prefixes the frequency only, so it never appears when the frequency is
            // NaN.
            var q = tensor.Attributes.HasFlag(TensorAttributes.IsTableOrImage) ? "~" : "";

            string info;
            // NaN means no frequency: only the shape is printed. Otherwise 0.## trims zeros, e.g.
            // 50 prints "50 Hz" and 12.5 prints "12.5 Hz".
            if (!double.IsNaN(tensor.Frequency))
            {
                info = $"{tensor.Shape} {q}{tensor.Frequency:0.##} Hz";
            }
            else
            {
                info = $"{tensor.Shape}";
            }

            switch (tensor.Type)
            {
                // The shift moves bits from fraction to integer part, e.g. Q15 with Shifted 3
                // prints "(Q4.12)".
                case ImValueType.Q7: info += $" (Q{1+tensor.Shifted}.{7-tensor.Shifted})"; break;
                case ImValueType.Q15: info += $" (Q{1+tensor.Shifted}.{15-tensor.Shifted})"; break;
                case ImValueType.Q31: info += $" (Q{1+tensor.Shifted}.{31-tensor.Shifted})"; break;
                // Scale is shown inverted and a null Scale counts as 1, so Scale 0.5 prints
                // "Scale=2".
                case ImValueType.D8: info += $" (D8 Scale={1f/(float)(tensor.Scale ?? 1d)} Offset={tensor.Offset})"; break;
                case ImValueType.D16: info += $" (D16 Scale={1f/(float)(tensor.Scale ?? 1d)} Offset={tensor.Offset})"; break;
                case ImValueType.D32: info += $" (D32 Scale={1f/(float)(tensor.Scale ?? 1d)} Offset={tensor.Offset})"; break;
                // Float32 and None add no suffix; any other type falls to its short name.
                case ImValueType.Float32: break;
                case ImValueType.None: break;
                default: info += $" ({tensor.Type.GetShortName()})"; break;
            }

            return info;
        }
    }
}

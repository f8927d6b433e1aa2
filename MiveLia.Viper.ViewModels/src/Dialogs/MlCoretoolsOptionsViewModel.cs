/*
 * Presents code-generation options for one architecture as bindable properties and validates two
 * integer fields typed as text. It reports their errors to a view through INotifyDataErrorInfo.
 * Each two-way property is fed by a projection of the options, platform or architecture streams,
 * and each change goes back out as a Message through the dispatch delegate instead of being stored
 * here. Two read-only flags derive from the architecture and target-platform streams. The minimum
 * and maximum limits come straight from MlCoretoolsOptions so the view can show the allowed range.
 */
using System.Collections;
using System.ComponentModel;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.Dialogs;

public class MlCoretoolsOptionsViewModel : ReactiveViewModel, INotifyDataErrorInfo
{
    public MlCoretoolsOptionsViewModel(
        IObservable<CodeGenerationArchitecture> selectedArchitecture,
        IObservable<CodeGenerationTargetPlatform> selectedTargetPlatform,
        IObservable<MlCoretoolsOptions> mlCoretoolsOptions,
        Action<Message> dispatch)
        : base(scheduler: null)
    {
        // IsVisible is true only while the selected architecture equals PelrebexPsoc; any other
        // architecture yields false.
        _isVisibleBinding = CreateOneWayBinding(
            selectedArchitecture.Select(a => a == CodeGenerationArchitecture.PelrebexPsoc),
            nameof(IsVisible));

        // The recursion limit is held as a string so the view can hold text that is not yet a
        // number. The integer from the options stream is shown via ToString and checked by
        // MlCoretoolsOptions.GetRecursionLimitErrors.
        _recursionLimitBinding = CreateValidatedTwoWayBinding(
            mlCoretoolsOptions.Select(o => o.RecursionLimit.ToString()),
            MlCoretoolsOptions.GetRecursionLimitErrors,
            r =>
            {
                // Only parseable text reaches dispatch: "12" sends a message carrying 12, while
                // "", "abc" or "99999999999" (beyond the int range) make TryParse fail and nothing
                // is sent.
                if (int.TryParse(r, out int value))
                    dispatch(new Message.SetRecursionLimitInCodeGenerationDialog(value));
            },
            nameof(RecursionLimit));

        _maxBlockDependencyBinding = CreateValidatedTwoWayBinding(
            mlCoretoolsOptions.Select(o => o.MaxBlockDependency.ToString()),
            MlCoretoolsOptions.GetMaxBlockDependencyErrors,
            b =>
            {
                // Same rule as for the recursion limit: text that does not parse as an int
                // produces no message at all.
                if (int.TryParse(b, out int value))
                    dispatch(new Message.SetMaxBlockDependencyInCodeGenerationDialog(value));
            },
            nameof(MaxBlockDependency));

        _sparsityBinding = CreateTwoWayBinding(
            mlCoretoolsOptions.Select(o => o.Sparsity),
            s => dispatch(new Message.SetSparsityInCodeGenerationDialog(s)),
            nameof(Sparsity));

        // True only for the PelrebexPsocEdgeM55U55 platform; like IsVisible it has no setter and
        // follows its stream alone.
        _m55U55SelectedBinding = CreateOneWayBinding(
            selectedTargetPlatform.Select(p => p == CodeGenerationTargetPlatform.PelrebexPsocEdgeM55U55),
            nameof(M55U55Selected));

        _ethosUMemoryModeBinding = CreateTwoWayBinding(
            mlCoretoolsOptions.Select(o => o.EthosUMemoryMode),
            m => dispatch(new Message.SetEthosUMemoryModeInCodeGenerationDialog(m)),
            nameof(EthosUMemoryMode));

        _ethosUOptimizeBinding = CreateTwoWayBinding(
            mlCoretoolsOptions.Select(o => o.EthosUOptimize),
            o => dispatch(new Message.SetEthosUOptimizeInCodeGenerationDialog(o)),
            nameof(EthosUOptimize));

        _ethosUSystemConfigBinding = CreateTwoWayBinding(
            mlCoretoolsOptions.Select(o => o.EthosUSystemConfig),
            c => dispatch(new Message.SetEthosUSystemConfigInCodeGenerationDialog(c)),
            nameof(EthosUSystemConfig));

        _ethosUTensorAllocatorBinding = CreateTwoWayBinding(
            mlCoretoolsOptions.Select(o => o.EthosUTensorAllocator),
            t => dispatch(new Message.SetEthosUTensorAllocatorInCodeGenerationDialog(t)),
            nameof(EthosUTensorAllocator));

        // Binds the platform stream directly, with no projection, so the same stream that drives
        // M55U55Selected also feeds this editable property.
        _selectedTargetPlatformBinding = CreateTwoWayBinding(
            selectedTargetPlatform,
            p => dispatch(new Message.SetTargetPlatformInCodeGenerationDialog(p)),
            nameof(SelectedTargetPlatform));

        _skipCleanupBinding = CreateTwoWayBinding(
            mlCoretoolsOptions.Select(o => o.SkipCleanup),
            c => dispatch(new Message.SetSkipCleanupInCodeGenerationDialog(c)),
            nameof(SkipCleanup));
    }

    public bool IsVisible => _isVisibleBinding.Value;

    public CodeGenerationTargetPlatform SelectedTargetPlatform
    {
        get => _selectedTargetPlatformBinding.Value;
        set => _selectedTargetPlatformBinding.Value = value;
    }

    public EthosUTensorAllocator EthosUTensorAllocator
    {
        get => _ethosUTensorAllocatorBinding.Value;
        set => _ethosUTensorAllocatorBinding.Value = value;
    }

    public EthosUSystemConfig EthosUSystemConfig
    {
        get => _ethosUSystemConfigBinding.Value;
        set => _ethosUSystemConfigBinding.Value = value;
    }

    public EthosUOptimize EthosUOptimize
    {
        get => _ethosUOptimizeBinding.Value;
        set => _ethosUOptimizeBinding.Value = value;
    }

    public EthosUMemoryMode EthosUMemoryMode
    {
        get => _ethosUMemoryModeBinding.Value;
        set => _ethosUMemoryModeBinding.Value = value;
    }

    public bool Sparsity
    {
        get => _sparsityBinding.Value;
        set => _sparsityBinding.Value = value;
    }

    public bool M55U55Selected => _m55U55SelectedBinding.Value;

    public bool SkipCleanup
    {
        get => _skipCleanupBinding.Value;
        set => _skipCleanupBinding.Value = value;
    }

    public string MaxBlockDependency
    {
        get => _maxBlockDependencyBinding.Value;
        set => _maxBlockDependencyBinding.Value = value;
    }

    /// <summary>
    /// The range bounds read straight through to MlCoretoolsOptions, the same type that supplies
    /// the two error functions used by the validated bindings.
    /// </summary>
    public int MaxBlockDependencyMinValue => MlCoretoolsOptions.MaxBlockDependencyMinValue;

    public int MaxBlockDependencyMaxValue => MlCoretoolsOptions.MaxBlockDependencyMaxValue;

    public string RecursionLimit
    {
        get => _recursionLimitBinding.Value;
        set => _recursionLimitBinding.Value = value;
    }

    public int RecursionLimitMinValue => MlCoretoolsOptions.RecursionLimitMinValue;

    public int RecursionLimitMaxValue => MlCoretoolsOptions.RecursionLimitMaxValue;

    #region INotifyDataErrorInfo

    /// <summary>
    /// Implemented explicitly and forwarded to the inherited HasErrors, ErrorsChanged and
    /// GetErrors, so INotifyDataErrorInfo callers reach the base class's error state without those
    /// members being redeclared here.
    /// </summary>
    bool INotifyDataErrorInfo.HasErrors => HasErrors;

    event EventHandler<DataErrorsChangedEventArgs>? INotifyDataErrorInfo.ErrorsChanged
    {
        add => ErrorsChanged += value;
        remove => ErrorsChanged -= value;
    }

    IEnumerable INotifyDataErrorInfo.GetErrors(string? propertyName) => GetErrors(propertyName);

    #endregion

    /// <summary>
    /// One-way bindings back the two read-only flags; the rest are two-way, and the two numeric
    /// fields are string-typed so invalid text can be held.
    /// </summary>
    private readonly IReactiveOneWayBinding<bool> _isVisibleBinding;
    private readonly IReactiveTwoWayBinding<string> _recursionLimitBinding;
    private readonly IReactiveTwoWayBinding<string> _maxBlockDependencyBinding;
    private readonly IReactiveTwoWayBinding<bool> _sparsityBinding;
    private readonly IReactiveOneWayBinding<bool> _m55U55SelectedBinding;
    private readonly IReactiveTwoWayBinding<EthosUMemoryMode> _ethosUMemoryModeBinding;
    private readonly IReactiveTwoWayBinding<EthosUOptimize> _ethosUOptimizeBinding;
    private readonly IReactiveTwoWayBinding<EthosUSystemConfig> _ethosUSystemConfigBinding;
    private readonly IReactiveTwoWayBinding<EthosUTensorAllocator> _ethosUTensorAllocatorBinding;
    private readonly IReactiveTwoWayBinding<CodeGenerationTargetPlatform> _selectedTargetPlatformBinding;
    private readonly IReactiveTwoWayBinding<bool> _skipCleanupBinding;
}

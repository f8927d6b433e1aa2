/*
 * Mirrors an observable dialog state into bindable properties for a code generation dialog and
 * turns most user edits into dispatched messages instead of changing that state itself. The
 * constructor projects `dialogState` once per property into one-way, two-way or validated
 * bindings. Each property getter reads its binding's current value, and most setters reach the
 * state only through the binding's dispatch callback. Validation errors come from two sources: the
 * output file name and C prefix bindings, and a child `MlCoretoolsOptions` view model whose error
 * changes are forwarded as `HasErrors` notifications.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using Brirotra;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;

namespace MiveLia.Viper.ViewModels.Dialogs
{
	public class CodeGenerationDialogViewModel
		: ReactiveViewModel, INotifyDataErrorInfo
	{
		/// <summary>
		/// Validated binding: edits are checked by
		/// `CodeGenerationDialogState.GetOutputFileNameErrors` before reaching the state, and its
		/// errors feed the base `HasErrors`.
		/// </summary>
		private readonly IReactiveTwoWayBinding<string> _outputFileNameBinding;
		/// <summary>
		/// Validated binding: edits are checked by `CodeGenerationDialogState.GetCPrefixErrors`,
		/// and its errors feed the base `HasErrors`.
		/// </summary>
		private readonly IReactiveTwoWayBinding<string> _cPrefixBinding;

		public bool ExperimentalFeaturesEnabled
		{
			get { return _experimentalFeaturesEnabledBinding.Value; }
		}

		/// <summary>
		/// Read-only, taken from the project's display name for the state's unit id.
		/// </summary>
		public string StartupUnitName
		{
			get { return _startupUnitNameBinding.Value; }
		}

		public string ProjectName
		{
			get { return _projectNameBinding.Value; }
		}

		public IEnumerable<CodeGenerationDialogNodeItemViewModel> AvailableInputCandidates { get; }

		/// <summary>
		/// The setter hands the value to the binding, whose callback dispatches
		/// `SetInputNodeIdInCodeGenerationDialog`; the getter reflects whatever `dialogState` emits
		/// next.
		/// </summary>
		public NodeId? SelectedInputNodeId
		{
			get { return _selectedInputNodeIdBinding.Value; }
			set { _selectedInputNodeIdBinding.Value = value; }
		}

		public IEnumerable<CodeGenerationDialogNodeItemViewModel> AvailableOutputCandidates { get; }

		public NodeId? SelectedOutputNodeId
		{
			get { return _selectedOutputNodeIdBinding.Value; }
			set { _selectedOutputNodeIdBinding.Value = value; }
		}

		public CodeGenerationArchitecture SelectedArchitecture
		{
			get { return _selectedArchitectureBinding.Value; }
			set { _selectedArchitectureBinding.Value = value; }
		}

		public MlCoretoolsOptionsViewModel MlCoretoolsOptions { get; }

		public string OutputFileName
		{
			get { return _outputFileNameBinding.Value; }
			set { _outputFileNameBinding.Value = value; }
		}

		public string RelativeOutputDirectory
		{
			get { return _relativeOutputDirectoryBinding.Value; }
			set { _relativeOutputDirectoryBinding.Value = value; }
		}

		/// <summary>
		/// The resolved directory, one-way from the state; it is edited either through
		/// `RelativeOutputDirectory` or by `SetOutputDirectoryCommand` with a full path.
		/// </summary>
		public FileSystemPath OutputDirectory
		{
			get { return _outputDirectoryBinding.Value; }
		}

		public IReactiveCommand<FileSystemPath> SetOutputDirectoryCommand { get; }

		public string CPrefix
		{
			get { return _cPrefixBinding.Value; }
			set { _cPrefixBinding.Value = value; }
		}

		public bool TimestampTracking
		{
			get { return _timestampTrackingBinding.Value; }
			set { _timestampTrackingBinding.Value = value; }
		}

		/// <summary>
		/// The binding's write callback is empty, so assigning this property dispatches nothing;
		/// the value is Visible for every target platform except `PelrebexAurixTC4x`.
		/// </summary>
		public Visibility UseCmsisVisibility
		{
			get { return _useCmsisVisibilityBinding.Value; }
			set { _useCmsisVisibilityBinding.Value = value; }
		}

		public bool UseCmsis
		{
			get { return _useCmsisBinding.Value; }
			set { _useCmsisBinding.Value = value; }
		}

		/// <summary>
		/// The inverse of `UseCmsisVisibility`: Visible only when the target platform is
		/// `PelrebexAurixTC4x`, and assignments are likewise ignored.
		/// </summary>
		public Visibility Tc4XOptionsVisibility
		{
			get { return _tc4XOptionsVisibilityBinding.Value; }
			set { _tc4XOptionsVisibilityBinding.Value = value; }
		}

		/// <summary>
		/// Together with `Clusters`, `BatchSize`, `SampleCount` and `ReGenerateData`, this reads
		/// from `State.MetaWareOptions`, and each one dispatches its own message on edit.
		/// </summary>
		public int VBufferSize
		{
			get { return _vBufferSizeBinding.Value; }
			set { _vBufferSizeBinding.Value = value; }
		}

		public int Clusters
		{
			get { return _clustersBinding.Value; }
			set { _clustersBinding.Value = value; }
		}

		public int BatchSize
		{
			get { return _batchSizeBinding.Value; }
			set { _batchSizeBinding.Value = value; }
		}

		public int SampleCount
		{
			get { return _sampleCountBinding.Value; }
			set { _sampleCountBinding.Value = value; }
		}

		public bool ReGenerateData
		{
			get { return _reGenerateDataBinding.Value; }
			set { _reGenerateDataBinding.Value = value; }
		}

		public TfLiteApi TfLiteApi
		{
			get { return _tfLiteApiBinding.Value; }
			set { _tfLiteApiBinding.Value = value; }
		}

		public IReactiveCommand GenerateCommand { get; }

		public IReactiveCommand CancelCommand { get; }

		/// <summary>
		/// True if either this view model's validated bindings or the child options view model
		/// report errors. For example, a valid file name and prefix with an invalid child option
		/// still yields true.
		/// </summary>
		public bool HasErrors
		{
			get { return base.HasErrors || MlCoretoolsOptions.HasErrors; }
		}

		/// <summary>
		/// The explicit interface event forwards subscribers to the base `ErrorsChanged`, so only
		/// this view model's own binding errors raise it; changes in the child's errors surface
		/// instead as a `PropertyChanged` for `HasErrors`.
		/// </summary>
		event EventHandler<DataErrorsChangedEventArgs> INotifyDataErrorInfo.ErrorsChanged
		{
			add { base.ErrorsChanged += value; }
			remove { base.ErrorsChanged -= value; }
		}

		/// <summary>
		/// Returns only this view model's own errors for the property; the child options view
		/// model's per-property errors are not included here.
		/// </summary>
		IEnumerable INotifyDataErrorInfo.GetErrors(string propertyName)
		{
			return base.GetErrors(propertyName);
		}

		public CodeGenerationDialogViewModel(
			IObservable<CodeGenerationDialogState> dialogState,
			IObservable<bool> experimentalFeaturesEnabled,
			Action<Message> dispatch,
			Func<NodeId, CodeGenerationDialogNodeItemViewModel> createInputNodeItem,
			Func<NodeId, CodeGenerationDialogNodeItemViewModel> createOutputNodeItem)
		{
			// The project and unit both come from each emitted state, so the name updates whenever
			// either one changes.
			_startupUnitNameBinding = CreateOneWayBinding(dialogState.Select(s => s.Project.GetUnitDisplayName(((Unit)s.Unit).Id)), nameof(StartupUnitName));
			_projectNameBinding = CreateOneWayBinding(dialogState.Select(s => s.Project.FilePath.Name), nameof(ProjectName));
			_experimentalFeaturesEnabledBinding = CreateOneWayBinding(experimentalFeaturesEnabled, nameof(ExperimentalFeaturesEnabled));

			// `SelectDistinct` passes the id list on only when it changes. The comparer pairs item
			// view models with ids by `Id`, and `createInputNodeItem` builds an item for an id.
			AvailableInputCandidates = BindListAsViewModels(
				dialogState.SelectDistinct(s => s.AvailableInputCandidateNodeIds),
				createInputNodeItem,
				(vm, id) => vm.Id == id);

			_selectedInputNodeIdBinding = CreateTwoWayBinding(
				dialogState.Select(s => s.State.InputNodeId),
				v => dispatch(new Message.SetInputNodeIdInCodeGenerationDialog(v)),
				nameof(SelectedInputNodeId));

			// Output candidates are projected to their node ids and materialized as an immutable
			// list, matching the element type used for the input candidates.
			AvailableOutputCandidates = BindListAsViewModels(
				dialogState.SelectDistinct(s => (IImmutableList<NodeId>)s.AvailableOutputCandidateNodes.Select(y => y.OutputNodeId).ToImmutableArray()),
				createOutputNodeItem,
				(vm, id) => vm.Id == id);

			_selectedOutputNodeIdBinding = CreateTwoWayBinding(
				dialogState.Select(s => s.State.OutputNodeId),
				v => dispatch(new Message.SetOutputNodeIdInCodeGenerationDialog(v)),
				nameof(SelectedOutputNodeId));

			_selectedArchitectureBinding = CreateTwoWayBinding(
				dialogState.Select(s => s.Architecture),
				v => dispatch(new Message.SetArchitectureInCodeGenerationDialog(v)),
				nameof(SelectedArchitecture));

			// The child gets the architecture, target platform and its own options slice of the
			// state, plus the same `dispatch`, so its edits travel the same message path.
			MlCoretoolsOptions = AddChildViewModel(() =>
				new MlCoretoolsOptionsViewModel(
					dialogState.Select(s => s.Architecture),
					dialogState.Select(s => s.State.TargetPlatform),
					dialogState.Select(s => s.State.MlCoretoolsOptions),
					dispatch));

			// Re-raises `HasErrors` whenever the child's errors change, because `HasErrors` above
			// depends on the child.
			EventHandler<DataErrorsChangedEventArgs> errorsChangedHandler = (sender, args) => RaisePropertyChanged(new PropertyChangedEventArgs(nameof(HasErrors)));
			MlCoretoolsOptions.ErrorsChanged += errorsChangedHandler;
			// Unsubscribes the handler when this view model is disposed.
			AddDisposable(System.Reactive.Disposables.Disposable.Create(() => MlCoretoolsOptions.ErrorsChanged -= errorsChangedHandler));

			// Display-only: `_ => { }` ignores writes, so the visibility follows only the target
			// platform.
			_useCmsisVisibilityBinding = CreateTwoWayBinding(
				dialogState.Select(s => s.State.TargetPlatform != CodeGenerationTargetPlatform.PelrebexAurixTC4x ? Visibility.Visible : Visibility.Collapsed),
				_ => { },
				nameof(UseCmsisVisibility));

			_outputFileNameBinding = CreateValidatedTwoWayBinding(
				dialogState.Select(s => s.State.OutputFileName),
				CodeGenerationDialogState.GetOutputFileNameErrors,
				v => dispatch(new Message.SetOutputFileNameInCodeGenerationDialog(v)),
				nameof(OutputFileName));
			// Editable relative path. The resulting absolute directory arrives back through
			// `OutputDirectory`.
			_relativeOutputDirectoryBinding = CreateTwoWayBinding(
				dialogState.Select(s => s.State.RelativeOutputDirectory),
				v => dispatch(new Message.SetRelativeOutputDirectoryInCodeGenerationDialog(v)),
				nameof(RelativeOutputDirectory));
			_outputDirectoryBinding = CreateOneWayBinding(
				dialogState.Select(s => s.OutputDirectory),
				nameof(OutputDirectory));
			// The command receives a full path as its parameter and dispatches it unchanged.
			SetOutputDirectoryCommand = BindCommand<FileSystemPath>(
				path => dispatch(new Message.SetOutputDirectoryInCodeGenerationDialog(path)));

			_cPrefixBinding = CreateValidatedTwoWayBinding(
				dialogState.Select(s => s.State.CPrefix),
				CodeGenerationDialogState.GetCPrefixErrors,
				v => dispatch(new Message.SetCPrefixInCodeGenerationDialog(v)),
				nameof(CPrefix));
			_timestampTrackingBinding = CreateTwoWayBinding(
				dialogState.Select(s => s.State.EnableTimestampTracking),
				v => dispatch(new Message.SetTimestampTrackingInCodeGenerationDialog(v)),
				nameof(TimestampTracking));
			_useCmsisBinding = CreateTwoWayBinding(
				dialogState.Select(s => s.State.UseCmsis),
				v => dispatch(new Message.SetUseCmsisInCodeGenerationDialog(v)),
				nameof(UseCmsis));
			_tfLiteApiBinding = CreateTwoWayBinding(
				dialogState.Select(s => s.State.TfLiteApi),
				v => dispatch(new Message.SetTfLiteMicroApiInCodeGenerationDialog(v)),
				nameof(TfLiteApi));
			// Same no-op write callback as the CMSIS visibility, with the opposite platform test.
			_tc4XOptionsVisibilityBinding = CreateTwoWayBinding(
				dialogState.Select(s => s.State.TargetPlatform == CodeGenerationTargetPlatform.PelrebexAurixTC4x ? Visibility.Visible : Visibility.Collapsed),
				_ => { },
				nameof(Tc4XOptionsVisibility));
			// The MetaWare bindings carry no validation of their own, so any int, zero or negative
			// included, is dispatched as entered.
			_vBufferSizeBinding = CreateTwoWayBinding(
				dialogState.Select(s => s.State.MetaWareOptions.VBufferSize),
				v => dispatch(new Message.SetMetaWareOptionsVBufSizeInCodeGenerationDialog(v)),
				nameof(VBufferSize));
			_clustersBinding = CreateTwoWayBinding(
				dialogState.Select(s => s.State.MetaWareOptions.Clusters),
				v => dispatch(new Message.SetMetaWareOptionsClustersInCodeGenerationDialog(v)),
				nameof(Clusters));
			_batchSizeBinding = CreateTwoWayBinding(
				dialogState.Select(s => s.State.MetaWareOptions.BatchSize),
				v => dispatch(new Message.SetMetaWareOptionsBatchSizeInCodeGenerationDialog(v)),
				nameof(BatchSize));
			_sampleCountBinding = CreateTwoWayBinding(
				dialogState.Select(s => s.State.MetaWareOptions.SampleCount),
				v => dispatch(new Message.SetMetaWareOptionsSampleCountInCodeGenerationDialog(v)),
				nameof(SampleCount));
			_reGenerateDataBinding = CreateTwoWayBinding(
				dialogState.Select(s => s.State.MetaWareOptions.ReGenerateData),
				v => dispatch(new Message.SetMetaWareOptionsReGenerateDataInCodeGenerationDialog(v)),
				nameof(ReGenerateData));

			// Availability follows `s.CanGenerate` from each state; executing it dispatches the
			// generate message.
			GenerateCommand = BindCommand(
				() => dispatch(new Message.GenerateInCodeGenerationDialog()),
				dialogState.Select(s => s.CanGenerate));
			// No availability stream is supplied here, unlike `GenerateCommand`.
			CancelCommand = BindCommand(
				() => dispatch(new Message.CancelInCodeGenerationDialog()));
		}

		/// <summary>
		/// Assigned exactly once in the constructor. The property getters above depend on those
		/// assignments having run.
		/// </summary>
		private readonly IReactiveOneWayBinding<string> _startupUnitNameBinding;
		private readonly IReactiveOneWayBinding<string> _projectNameBinding;
		private readonly IReactiveOneWayBinding<bool> _experimentalFeaturesEnabledBinding;
		private readonly IReactiveOneWayBinding<FileSystemPath> _outputDirectoryBinding;
		private readonly IReactiveTwoWayBinding<NodeId?> _selectedInputNodeIdBinding;
		private readonly IReactiveTwoWayBinding<NodeId?> _selectedOutputNodeIdBinding;
		private readonly IReactiveTwoWayBinding<CodeGenerationArchitecture> _selectedArchitectureBinding;
		private readonly IReactiveTwoWayBinding<Visibility> _useCmsisVisibilityBinding;
		private readonly IReactiveTwoWayBinding<string> _relativeOutputDirectoryBinding;
		private readonly IReactiveTwoWayBinding<bool> _timestampTrackingBinding;
		private readonly IReactiveTwoWayBinding<bool> _useCmsisBinding;
		private readonly IReactiveTwoWayBinding<TfLiteApi> _tfLiteApiBinding;
		private readonly IReactiveTwoWayBinding<Visibility> _tc4XOptionsVisibilityBinding;
		private readonly IReactiveTwoWayBinding<int> _vBufferSizeBinding;
		private readonly IReactiveTwoWayBinding<int> _clustersBinding;
		private readonly IReactiveTwoWayBinding<int> _batchSizeBinding;
		private readonly IReactiveTwoWayBinding<int> _sampleCountBinding;
		private readonly IReactiveTwoWayBinding<bool> _reGenerateDataBinding;
	}
}

/*
 * Connects a shell timeline document to a Viper session view model and runs execution sessions
 * against the timeline. When SessionInfo changes, any running session is stopped and a new
 * timeline view model is built. A local or remote session is then created and initialized. Media
 * that cannot record start executing at once; otherwise the timeline's StartRecording and
 * StopRecording events start and stop execution. _activeSession and _cancellationTokenSource hold
 * the single running session and its cancel signal, shared by the start and stop paths. Disposal
 * of the document stops the session, closes the view model unless OnClosed was called, detaches
 * handlers and deletes the temp folder.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using MiveLia.Modules.ViperProject.Timeline;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Services;
using MiveLia.Track.Repositories;
using MiveLia.Viper.ViewModels.Documents;
using MiveLia.Wpf.Controls;
using MiveLia.Wpf.Utils;
using Drarelix.Viper.Infrastructure.Api.Process;
using Drarelix.Viper.Model;
using Prism.Ioc;
using MiveLia.Modules.SolutionExplorer.Api;

namespace MiveLia.Modules.ViperProject.Documents;
public class TimelineDocumentAdapter : IDocumentWrapper
{
	private readonly ITimelineDocument _document;
	private readonly ViperSessionDocumentViewModel _viewModel;
	private readonly ISystemDialogService _systemDialogService;
	private readonly IOutputWindowService _outputWindowService;
	private readonly IProcessFactory _processFactory;
	/// <summary>
	/// One folder per adapter under the system temp path, named tmp_ plus 32 hex digits from the
	/// Guid "N" format. CreateSessionAsync creates it and document disposal deletes it.
	/// </summary>
	private readonly string _tempSessionFolderPath;
	/// <summary>
	/// A new source is made for each start; StopExecutionAsync cancels it and sets it back to null.
	/// </summary>
	private CancellationTokenSource? _cancellationTokenSource;
	/// <summary>
	/// Kept across stop and restart of recording so that StartExecutionAsync can reuse it. It is
	/// null after a stop or after a failed initialization.
	/// </summary>
	private ISession? _activeSession;
	private bool _wasClosedFromModel;

	public TimelineDocumentAdapter(ITimelineDocument document,
		ViperSessionDocumentViewModel viewModel, ISystemDialogService systemDialogService,
		IOutputWindowService outputWindowService, IProcessFactory processFactory)
	{
		_document = document;
		_viewModel = viewModel;
		_systemDialogService = systemDialogService;
		_outputWindowService = outputWindowService;
		_processFactory = processFactory;

		_viewModel.PropertyChanged += OnViewModelPropertyChanged;
		_viewModel.CloseCommand.CanExecuteChanged += OnCanExecuteChanged;

		_document.Disposed += OnTimelineDocumentDisposed;
		_document.PropertyChanged += OnDocumentPropertyChanged;

		_tempSessionFolderPath = Path.Combine(Path.GetTempPath(), $"tmp_{Guid.NewGuid():N}");

		// Sets the initial layout mode and title. No timeline or session exists until SessionInfo
		// changes.
		UpdateTabLayoutMode();
		UpdateTitle();
	}

	/// <summary>
	/// Gets the document.
	/// </summary>
	public IDocument Document => _document;

	/// <summary>
	/// Gets the view model.
	/// </summary>
	public DocumentViewModel ViewModel => _viewModel;

	/// <summary>
	/// Called when close command was executed from the model.
	/// </summary>
	public void OnClosed()
	{
		_wasClosedFromModel = true;
	}

	private void RecreateTimeline(ViperSessionInfo sessionInfo)
	{
		// The old timeline is detached before disposal so that its recording events no longer
		// reach this adapter.
		if (_document.Timeline is not null)
		{
			_document.Timeline.StopRecording -= OnTimelineRecordingStopped;
			_document.Timeline.StartRecording -= OnTimelineRecordingStarted;
			_document.Timeline.Dispose();
		}

		var repository = new ViperTimelineRepository();

		// Each timeline is resolved from the Prism container with a fresh repository and this
		// adapter's dialog service passed as constructor arguments.
		_document.Timeline = ContainerLocator.Container.Resolve<ITimelineViewModel>(
			(typeof(ITimelineRepository), repository),
			(typeof(ISystemDialogService), _systemDialogService));

		_document.Timeline.StartRecording += OnTimelineRecordingStarted;
		_document.Timeline.StopRecording += OnTimelineRecordingStopped;
		_document.Timeline.MediaSupportsRecording = sessionInfo.IsRecordingSupported;

		ClearTracks(sessionInfo);
	}

	private void UpdateTabLayoutMode()
	{
		// Only turns preview on. A false IsPreviewTab leaves the current layout mode unchanged.
		if (_viewModel.IsPreviewTab)
		{
			_document.TabLayoutMode = TabLayoutMode.Preview;
		}
	}

	private void UpdateTitle()
	{
		_document.Title = _viewModel.DocumentTitle;

		if (_document is IFileDocument fileDocument)
		{
			fileDocument.FileName = _viewModel.DocumentTitle;
		}
	}

	private void OnDocumentPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(ITimelineDocument.TabLayoutMode))
		{
			// The reverse of UpdateTabLayoutMode: a layout change made on the shell side is
			// mirrored into the view model.
			_viewModel.IsPreviewTab = _document.TabLayoutMode is TabLayoutMode.Preview;
		}
	}

	private async void OnTimelineRecordingStarted(object? sender, EventArgs e)
	{
		// Recording events drive execution only for media that support recording. Other media are
		// started from the SessionInfo handler.
		if (_document.Timeline.MediaSupportsRecording)
		{
			await StartExecutionAsync();
		}
	}

	private async void OnTimelineRecordingStopped(object? sender, EventArgs e)
	{
		if (_document.Timeline.MediaSupportsRecording)
		{				
			await StopExecutionAsync();
		}
	}

	private async Task StartExecutionAsync()
	{
		try
		{
			// Only create a new session if one doesn't exist
			// A session can exist if user is paused or changing execution context
			if (_activeSession is null)
			{
				var sessionInfo = _viewModel.SessionInfo;

				// A new session always starts with empty tracks.
				ClearTracks(sessionInfo);

				await CreateSessionAsync(sessionInfo);
			}

			ShowSpinner();

			_cancellationTokenSource = new CancellationTokenSource();

			// _activeSession is non-null here, because CreateSessionAsync either assigns it or
			// throws.
			await _activeSession!.StartAsync(_cancellationTokenSource.Token);

			HideSpinner();
		}
		catch (Exception ex)
		{
			// On failure, playback or recording is stopped and the session is torn down before the
			// error dialog is shown.
			if (_document.Timeline.IsPlaying || _document.Timeline.IsRecording)
			{
				_document.Timeline.Stop();
			}

			await StopExecutionAsync();

			_systemDialogService.ShowErrorDialog(ex.Message);
		}
	}

	private async Task StopExecutionAsync()
	{
		// With no token and no session, this only toggles the spinner.
		ShowSpinner();

		// Signal to Session that we need to stop
		if (_cancellationTokenSource != null)
			await _cancellationTokenSource.CancelAsync();

		// Cleared so that the next start creates a fresh source.
		_cancellationTokenSource = null;

		// Stop Session
		if (_activeSession is not null)
		{
			try
			{
				// An error from StopAsync is shown, but the session is still disposed below.
				await _activeSession.StopAsync();
			}
			catch (Exception ex)
			{
				_systemDialogService.ShowErrorDialog(ex.Message);
			}
		}

		// Dispose of session
		if (_activeSession is not null)
		{
			await _activeSession.DisposeAsync();
		}

		_activeSession = null;

		HideSpinner();
	}

	private async void OnLocalServerProcessExited(ProcessExecutionResult result)
	{
		// The wall time is the exit time minus the start time. A process that ran five seconds
		// prints 00:00:05.
		var wallTime = result.ExitTime - result.StartTime;

		_outputWindowService.WriteLine($"Process {result.ProcessId} exited with {result.ExitCode}\n" +
											$"  Wall time       : {wallTime}\n" +
											$"  Privileged time : {result.PrivilegedProcessorTime}\n" +
											$"  User time       : {result.UserProcessorTime}\n\n",
											OutputTextDecorationType.System);

		// An exiting local server process ends the session as if the user had stopped it.
		await StopExecutionAsync();
	}

	private void ShowSpinner()
	{
		DispatcherHelper.Invoke(() =>
		{
			_document.Timeline.TimelineBusy = true;
		});
	}

	private void HideSpinner()
	{
		DispatcherHelper.Invoke(() =>
		{
			_document.Timeline.TimelineBusy = false;
		});
	}

	/// <summary>
	/// Initializes the execution of the timeline from the sessionInfo data.
	/// </summary>
	private async Task CreateSessionAsync(ViperSessionInfo sessionInfo)
	{
		// A null LocalServerFilePath selects a remote session. Otherwise its Value is the server
		// path for a local session.
		var localServerPath = sessionInfo.LocalServerFilePath;

		// Called on every session creation. CreateDirectory does nothing when the folder already
		// exists.
		Directory.CreateDirectory(_tempSessionFolderPath);

		if (localServerPath is null)
		{
			_activeSession = new RemoteSession(_document.Timeline,
				sessionInfo.GraphExecutionContext.Interops, _tempSessionFolderPath);
		}
		else
		{
			var session = new LocalSession(
				_document.Timeline,
				sessionInfo.GraphExecutionContext.Interops,
				_tempSessionFolderPath,
				localServerPath.Value,
				_outputWindowService,
				_processFactory);

			session.ProcessExited += OnLocalServerProcessExited;

			_activeSession = session;
		}

		try
		{
			// Errors while initializing release the session and are rethrown for the caller to
			// report.
			await _activeSession.InitializeAsync();
		}
		catch (Exception)
		{
			await _activeSession.DisposeAsync();
			_activeSession = null;
			throw;
		}
	}

	private void ClearTracks(ViperSessionInfo sessionInfo)
	{
		DispatcherHelper.Invoke(() =>
		{
			_document.Timeline.Tracks.Clear();
		});

		// When opening a file, the result here is false because it's a freshly created timeline, and tracks will
		// only be added later (so document update across views are not yet performed).
		// Only when the tracks are actually added that a document update event can be triggered.
		if (_document is IFileDocument fileDocument)
		{
			fileDocument.IsModified = true;

			// The reload arguments carry a zero start offset plus the execution context's labels
			// and project directory.
			var labels = sessionInfo.GraphExecutionContext.Labels.ToList();

			var projectDirectory = sessionInfo.GraphExecutionContext.ProjectDirectory.Path;

			var args = new ImsessionDocumentLoadArgs(TimeSpan.Zero, labels, projectDirectory);

			DispatcherHelper.Invoke(() =>
			{
				fileDocument.UpdateArgs(args);
			});
		}
	}

	private void Unsubscribe()
	{
		// Uses the same detach-then-dispose order as RecreateTimeline.
		if (_document.Timeline is not null)
		{
			_document.Timeline.StopRecording -= OnTimelineRecordingStopped;
			_document.Timeline.StartRecording -= OnTimelineRecordingStarted;
			_document.Timeline.Dispose();
		}

		_document.PropertyChanged -= OnDocumentPropertyChanged;
		_document.Disposed -= OnTimelineDocumentDisposed;

		_viewModel.CloseCommand.CanExecuteChanged -= OnCanExecuteChanged;
		_viewModel.PropertyChanged -= OnViewModelPropertyChanged;		
	}

	private async void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(ViperSessionDocumentViewModel.IsPreviewTab))
		{
			UpdateTabLayoutMode();
		}
		else if (e.PropertyName == nameof(_viewModel.DocumentTitle))
		{
			UpdateTitle();
		}
		else if (e.PropertyName == nameof(ViperSessionDocumentViewModel.SessionInfo))
		{
			// A running session is stopped before the timeline it writes to is replaced.
			if (_activeSession is not null)
			{
				await StopExecutionAsync();
			}
			
			try
			{
				var sessionInfo = _viewModel.SessionInfo;
				
				RecreateTimeline(sessionInfo);
				
				await CreateSessionAsync(sessionInfo);
				
				if (!_document.Timeline.MediaSupportsRecording)
				{
					await StartExecutionAsync();							
				}
			}
			catch (Exception ex)
			{
				// Turning recording support off keeps the recording handlers from starting
				// execution on a timeline whose session failed. The message is shown on the
				// timeline and in a dialog.
				_document.Timeline.MediaSupportsRecording = false;
				_document.Timeline.TimelineErrorMessage = ex.Message;
				
				_systemDialogService.ShowErrorDialog(ex.Message);
			}
		}
	}

	private static void OnCanExecuteChanged(object? sender, EventArgs e)
	{
	}

	private async void OnTimelineDocumentDisposed(object? sender, EventArgs e)
	{
		// The session is stopped first, so it is disposed before Unsubscribe disposes the timeline
		// it uses.
		await StopExecutionAsync();

		if (!_wasClosedFromModel) ViewModel.CloseCommand.Execute(null);

		Unsubscribe();

		// Remove temp session folder
		if (Directory.Exists(_tempSessionFolderPath))
			Directory.Delete(_tempSessionFolderPath, true);
	}
}

/*
 * Holds the bindable state that wizard steps share: position, name, description, and the
 * completed, active and loading flags. Activate and Deactivate manage these flags, while
 * subclasses add their own behavior through ActivateInternal and CompleteInternal.
 */
using Prism.Mvvm;

namespace MiveLia.Modules.DataImport.ViewModels;

public abstract class StepperStepBase : BindableBase, IStepperStep
{
	private bool _completed;

	private int _stepIndex;

	private bool _isLoading;

	private string _loadingText;

	private bool _isActive;

	public int StepIndex
	{
		get
		{
			return _stepIndex;
		}
		set
		{
			SetProperty(ref _stepIndex, value, "StepIndex");
		}
	}

	public string Name { get; }

	public string Description { get; }

	public bool Completed
	{
		get
		{
			return _completed;
		}
		set
		{
			SetProperty(ref _completed, value, "Completed");
		}
	}

	public bool IsActive
	{
		get
		{
			return _isActive;
		}
		set
		{
			SetProperty(ref _isActive, value, "IsActive");
		}
	}

	public bool IsLoading
	{
		get
		{
			return _isLoading;
		}
		set
		{
			SetProperty(ref _isLoading, value, "IsLoading");
		}
	}

	public string LoadingText
	{
		get
		{
			return _loadingText;
		}
		set
		{
			SetProperty(ref _loadingText, value, "LoadingText");
		}
	}

	public StepperStepBase(string name, string description, int stepIndex)
	{
		Name = name;
		Description = description;
		StepIndex = stepIndex;
	}

	/// <summary>
	/// Clears Completed and marks the step active before the subclass hook runs; previousStepArgs
	/// is null for the first step and when the wizard steps back.
	/// </summary>
	public void Activate(StepCompletionArgs previousStepArgs = null)
	{
		Completed = false;
		IsActive = true;
		ActivateInternal(previousStepArgs);
	}

	protected virtual void ActivateInternal(StepCompletionArgs previousStepArgs)
	{
	}

	public void Deactivate()
	{
		IsActive = false;
		Completed = false;
	}

	/// <summary>
	/// Whatever the subclass returns goes to the wizard, which advances only on the argument type
	/// it expects for that step.
	/// </summary>
	public StepCompletionArgs Complete()
	{
		return CompleteInternal();
	}

	protected abstract StepCompletionArgs CompleteInternal();
}

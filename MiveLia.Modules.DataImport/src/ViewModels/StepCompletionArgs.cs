/*
 * Empty base type for the arguments a completed wizard step passes on.
 */
namespace MiveLia.Modules.DataImport.ViewModels;

public abstract class StepCompletionArgs
{
	protected StepCompletionArgs()
	{
	}
}

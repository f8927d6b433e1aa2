using System.Collections.ObjectModel;

namespace MiveLia.Modules.DataImport.ViewModels.DataImportSteps
{
	/// <summary>
	/// How an option is chosen: one of its sub-options, or a file picked by browsing.
	/// </summary>
	enum UseCaseOptionType
	{
		OneOf,
		FileBrowse,
	}

	/// <summary>
	/// A choice offered by the data type step, with its value and sub-options.
	/// </summary>
	interface IUseCaseOption
	{
		string Name { get; }
		string Description { get; }
		object Value { get; set; }
		ReadOnlyCollection<IUseCaseOption> SubOptions { get; }
		UseCaseOptionType UseCaseOptionType { get; set; }
	}
}

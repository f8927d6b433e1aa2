/*
 * Nested sealed records of the abstract Message record, each carrying one positional value for a
 * code generation dialog setting. Each numbered record passes its own tag field to the Message
 * base constructor, so a message can be told apart by that tag as well as by its runtime type. As
 * records, two messages of one kind holding equal values compare equal.
 */
using System;
using Brirotra;
using Drarelix.Viper.Model;

namespace Drarelix.Viper.Core
{
	public abstract partial record Message
	{
		
		public sealed partial record SetMetaWareOptionsClustersInCodeGenerationDialog
			: Message
		{
		
		}
		
		public sealed record SetMetaWareOptionsReGenerateDataInCodeGenerationDialog(Boolean ReGenerateData)
			: Message(_SetMetaWareOptionsReGenerateDataInCodeGenerationDialogTag)
		{
		
		}
		
		
		public sealed record SetMetaWareOptionsSampleCountInCodeGenerationDialog(Int32 SampleCount)
			: Message(_SetMetaWareOptionsSampleCountInCodeGenerationDialogTag)
		{
		
		}
		
		
		public sealed record SetMetaWareOptionsVBufSizeInCodeGenerationDialog(Int32 VBufferSize)
			: Message(_SetMetaWareOptionsVBufSizeInCodeGenerationDialogTag)
		{
		
		}
		
		
		public sealed record SetOutputDirectoryInCodeGenerationDialog(FileSystemPath OutputDirectory)
			: Message(_SetOutputDirectoryInCodeGenerationDialogTag)
		{
		
		}
		
		
		public sealed record SetOutputFileNameInCodeGenerationDialog(String OutputFileName)
			: Message(_SetOutputFileNameInCodeGenerationDialogTag)
		{
		
		}
		
		
		/// <summary>
		/// The payload is declared NodeId?, so a message may carry null here.
		/// </summary>
		public sealed record SetOutputNodeIdInCodeGenerationDialog(NodeId? OutputNodeId)
			: Message(_SetOutputNodeIdInCodeGenerationDialogTag)
		{
		
		}
		
		
		public sealed record SetRecursionLimitInCodeGenerationDialog(Int32 RecursionLimit)
			: Message(_SetRecursionLimitInCodeGenerationDialogTag)
		{
		
		}
		
		
		/// <summary>
		/// The directory is held as a plain string, whereas the output directory message above
		/// carries a FileSystemPath.
		/// </summary>
		public sealed record SetRelativeOutputDirectoryInCodeGenerationDialog(String RelativeOutputDirectory)
			: Message(_SetRelativeOutputDirectoryInCodeGenerationDialogTag)
		{
		
		}
		
	
	}
}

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
		
		/// <summary>
		/// Being records, two messages of the same type holding the same value compare equal, so
		/// equality alone cannot tell repeated settings apart.
		/// </summary>
		public sealed record SetMetaWareOptionsReGenerateDataInCodeGenerationDialog(Boolean ReGenerateData)
			: Message(37)
		{
		
		}
		
		
		public sealed record SetMetaWareOptionsSampleCountInCodeGenerationDialog(Int32 SampleCount)
			: Message(38)
		{
		
		}
		
		
		public sealed record SetMetaWareOptionsVBufSizeInCodeGenerationDialog(Int32 VBufferSize)
			: Message(39)
		{
		
		}
		
		
		public sealed record SetOutputDirectoryInCodeGenerationDialog(FileSystemPath OutputDirectory)
			: Message(40)
		{
		
		}
		
		
		public sealed record SetOutputFileNameInCodeGenerationDialog(String OutputFileName)
			: Message(41)
		{
		
		}
		
		
		/// <summary>
		/// OutputNodeId may be null, so this message can carry no node at all.
		/// </summary>
		public sealed record SetOutputNodeIdInCodeGenerationDialog(NodeId? OutputNodeId)
			: Message(42)
		{
		
		}
		
		
		public sealed record SetRecursionLimitInCodeGenerationDialog(Int32 RecursionLimit)
			: Message(43)
		{
		
		}
		
		
		public sealed record SetRelativeOutputDirectoryInCodeGenerationDialog(String RelativeOutputDirectory)
			: Message(44)
		{
		
		}
		
	
	}
}

using System;
using Drarelix.Viper.Model;

namespace Drarelix.Viper.Core;

public partial record Message : IEquatable<Message>
{
	public sealed partial record OnLoadH5FileSucceeded
	{
		private double y = Y;

		/// <summary>
		/// Y is stored in y, so setting Y through init or a with-expression changes what
		/// Deconstruct returns.
		/// </summary>
		public double Y
		{
			get => y;
			init => y = value;
		}

		/// <summary>
		/// Positional patterns and tuple deconstruction bind in this order, so reordering these
		/// parameters silently swaps values at every call site.
		/// </summary>
		public void Deconstruct(
			out DocumentId DocumentId,
			out NodeTemplate.Collection TemplateCollection,
			out double X,
			out double Y
		)
		{
			DocumentId = this.DocumentId;
			TemplateCollection = this.TemplateCollection;
			X = this.X;
			Y = this.Y;
		}
	}

	/// <summary>
	/// These kinds take tags 80 through 85, one value each.
	/// </summary>
	public sealed record OnReloadModifiedUnitFileDialogCancel(
		ProjectId ProjectId,
		DocumentId DocumentId
	) : Message(
		tag: 80
	)
	{
	}

	public sealed record OnReloadModifiedUnitFileDialogOk(
		ProjectId ProjectId,
		DocumentId DocumentId,
		bool OverwriteAllFiles
	) : Message(
		tag: 81
	)
	{
	}

	public sealed record OnSaveUnitDocumentFailed(
		DocumentId DocumentId,
		Exception Exception
	) : Message(
		tag: 82
	)
	{
	}

	public sealed record OnSaveUnitDocumentSucceeded(
		DocumentId DocumentId
	) : Message(
		tag: 83
	)
	{
	}

	public sealed record OnSerializeCopiedGraphDataFailed(
		DocumentId DocumentId,
		Exception Exception
	) : Message(
		tag: 84
	)
	{
	}

	public sealed record OnSerializeCopiedGraphDataSucceeded(
		DocumentId DocumentId,
		string Xml
	) : Message(
		tag: 85
	)
	{
	}
}

using System;
using System.Collections.Generic;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.Entities;
using Drarelix.Viper.Model;
using Brirotra;

namespace Drarelix.Viper.Core;

public abstract partial record Message
{
	public sealed record LoadImageCollectionNode(DocumentId DocumentId) : Message(166);
	public sealed record OnDeleteImageSessionsFailed(Exception Exception) : Message(167);

	public sealed record OnDeleteImageSessionsSucceeded(
		NodeId NodeId,
		DocumentId DocumentId) : Message(168);

	public sealed record OnLoadImageSessionsFailed(Exception Exception) : Message(169);
	/// <summary>
	/// Record equality compares SessionFiles by list reference, so two messages holding the same
	/// paths in separate lists are unequal, and the list can still change after sending.
	/// </summary>
	public sealed record OnLoadImageSessionsSucceeded(DocumentId DocumentId, List<FileSystemPath> SessionFiles) : Message(170);
	public sealed record SetImageCollectionCameraBurstMode(DocumentId Id, bool BurstMode, bool UpdateParentDocument) : Message(171);
	public sealed partial record SetImageCollectionDocumentCameraBurstMode(DocumentId Id, bool BurstMode, bool UpdateParentDocument) : Message(172);
}

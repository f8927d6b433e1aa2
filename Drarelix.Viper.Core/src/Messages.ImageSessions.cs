/*
 * Declares nested message records for image-collection work: a request to load a collection node,
 * success and failure results for loading and deleting image sessions, and two burst-mode setters.
 * Each record passes its own tag constant to the Message base constructor.
 */
using System;
using System.Collections.Generic;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.Entities;
using Drarelix.Viper.Model;
using Brirotra;

namespace Drarelix.Viper.Core;

public abstract partial record Message
{
	public sealed record LoadImageCollectionNode(DocumentId DocumentId) : Message(_LoadImageCollectionNodeTag);
	public sealed record OnDeleteImageSessionsFailed(Exception Exception) : Message(_OnDeleteImageSessionsFailedTag);

	public sealed record OnDeleteImageSessionsSucceeded(
		NodeId NodeId,
		DocumentId DocumentId) : Message(_OnDeleteImageSessionsSucceededTag);

	public sealed record OnLoadImageSessionsFailed(Exception Exception) : Message(_OnLoadImageSessionsFailedTag);
	/// <summary>
	/// Holds the SessionFiles list by reference, so changes made to that List after construction
	/// show through the record.
	/// </summary>
	public sealed record OnLoadImageSessionsSucceeded(DocumentId DocumentId, List<FileSystemPath> SessionFiles) : Message(_OnLoadImageSessionsSucceededTag);
	/// <summary>
	/// Has the same three fields as the next record but a different tag, so handlers can tell the
	/// two apart.
	/// </summary>
	public sealed record SetImageCollectionCameraBurstMode(DocumentId Id, bool BurstMode, bool UpdateParentDocument) : Message(_SetImageCollectionCameraBurstModeTag);
	public sealed partial record SetImageCollectionDocumentCameraBurstMode(DocumentId Id, bool BurstMode, bool UpdateParentDocument) : Message(_SetImageCollectionDocumentCameraBurstModeTag);
}

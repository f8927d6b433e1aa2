#nullable enable

using System;
using System.Collections.Generic;
using System.Text;

namespace Drarelix.Viper.Core
{
    public abstract partial record class Message
    {
        /// <summary>Represents a message that when processed causes the ImageFileType property of a node in a document to be updated to the specified value.</summary>
        public sealed partial record class SetCompoundUnitDocumentImageCollectionNodeFileType : Message
        {
            /// <summary>Determines whether the specified <see cref="SetCompoundUnitDocumentImageCollectionNodeFileType"/> is equal to the current <see cref="SetCompoundUnitDocumentImageCollectionNodeFileType"/>.</summary>
            /// <param name="other">The other <see cref="SetCompoundUnitDocumentImageCollectionNodeFileType"/> to compare with the current <see cref="SetCompoundUnitDocumentImageCollectionNodeFileType"/> for equality.</param>
            /// <returns><see langword="true"/> when the specified <see cref="SetCompoundUnitDocumentImageCollectionNodeFileType"/> is equal to the current <see cref="SetCompoundUnitDocumentImageCollectionNodeFileType"/>, otherwise <see langword="false"/>.</returns>
            public bool Equals(SetCompoundUnitDocumentImageCollectionNodeFileType? other)
            {
                return
                    ReferenceEquals(this, other)
                    || (base.Equals(other)
                        && EqualityComparer<Drarelix.Viper.Model.DocumentId>.Default.Equals(DocumentId, other.DocumentId)
                        && EqualityComparer<Drarelix.Viper.Model.NodeId>.Default.Equals(NodeId, other.NodeId)
                        && EqualityComparer<Drarelix.Viper.Model.ImageFileType>.Default.Equals(FileType, other.FileType)
                        && EqualityComparer<bool>.Default.Equals(UpdateImageCollectionDocuments, other.UpdateImageCollectionDocuments));
            }

            /// <summary>Initializes a new record from a specified existing record of the same type.</summary>
            /// <param name="original">The existing record to copy.</param>
            private SetCompoundUnitDocumentImageCollectionNodeFileType(SetCompoundUnitDocumentImageCollectionNodeFileType original) : base(original)
            {
                DocumentId = original.DocumentId;
                NodeId = original.NodeId;
                FileType = original.FileType;
                UpdateImageCollectionDocuments = original.UpdateImageCollectionDocuments;
            }

            /// <summary>Deconstructs a record class by assigning its property values to corresponding variables.</summary>
            public void Deconstruct(out Drarelix.Viper.Model.DocumentId DocumentId, out Drarelix.Viper.Model.NodeId NodeId, out Drarelix.Viper.Model.ImageFileType FileType, out bool UpdateImageCollectionDocuments)
            {
                DocumentId = this.DocumentId;
                NodeId = this.NodeId;
                FileType = this.FileType;
                UpdateImageCollectionDocuments = this.UpdateImageCollectionDocuments;
            }
        }

        /// <summary>Represents a message that when processed causes the ParentFolder property of a node in a document to be updated.</summary>
        public sealed record class SetCompoundUnitDocumentImageCollectionNodeParentFolder : Message
        {
            /// <summary>Gets the ID of the document whose node's ParentFolder property is to be updated.</summary>
            public Drarelix.Viper.Model.DocumentId DocumentId { get; init; }

            /// <summary>Gets the ID of the node whose ParentFolder property is to be updated.</summary>
            public Drarelix.Viper.Model.NodeId NodeId { get; init; }

            /// <summary>Gets the value that the ParentFolder property of the specified node is to be updated to.</summary>
            public global::Brirotra.FileSystemPath Path { get; init; }

            /// <summary>Gets a value indicating whether or not the documents of the image collection are to be updated after updating the relevant node.</summary>
            public bool UpdateImageCollectionDocuments { get; init; }

            /// <summary>Initializes a new instance of the <see cref="SetCompoundUnitDocumentImageCollectionNodeParentFolder"/> class.</summary>
            /// <param name="DocumentId">The document whose node's ParentFolder property is to be updated.</param>
            /// <param name="NodeId">The ID of the node whose ParentFolder property is to be updated.</param>
            /// <param name="Path">The value that the ParentFolder property of the specified node is to be updated to.</param>
            /// <param name="UpdateImageCollectionDocuments">Whether or not the documents of the image collection are to be updated after updating the relevant node.</param>
            public SetCompoundUnitDocumentImageCollectionNodeParentFolder(Drarelix.Viper.Model.DocumentId DocumentId, Drarelix.Viper.Model.NodeId NodeId, global::Brirotra.FileSystemPath Path, bool UpdateImageCollectionDocuments) : base(_SetCompoundUnitDocumentImageCollectionNodeParentFolderTag)
            {
                this.DocumentId = DocumentId;
                this.NodeId = NodeId;
                this.Path = Path;
                this.UpdateImageCollectionDocuments = UpdateImageCollectionDocuments;
            }

            /// <summary>Gets a type that is used to determine equality of instances.</summary>
            protected override Type EqualityContract => typeof(SetCompoundUnitDocumentImageCollectionNodeParentFolder);

            /// <summary>Returns a string representation of the current <see cref="SetCompoundUnitDocumentImageCollectionNodeParentFolder"/>.</summary>
            /// <returns>A string representation of the current <see cref="SetCompoundUnitDocumentImageCollectionNodeParentFolder"/>.</returns>
            public override string ToString()
            {
                StringBuilder b = new();
                b.Append("SetCompoundUnitDocumentImageCollectionNodeParentFolder");
                b.Append(" { ");
                if (PrintMembers(b)) {
                    b.Append(' ');
                }
                b.Append('}');
                return b.ToString();
            }

            /// <summary>Appends a string representation of the record to the specified builder.</summary>
            /// <returns>A value that indicates whether the string representation needs to be appended.</returns>
            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder)) {
                    builder.Append(", ");
                }
                builder.Append(nameof(DocumentId));
                builder.Append(" = ");
                builder.Append(DocumentId.ToString());
                builder.Append(", ");
                builder.Append(nameof(NodeId));
                builder.Append(" = ");
                builder.Append(NodeId.ToString());
                builder.Append(", ");
                builder.Append(nameof(Path));
                builder.Append(" = ");
                builder.Append(Path.ToString());
                builder.Append(", ");
                builder.Append(nameof(UpdateImageCollectionDocuments));
                builder.Append(" = ");
                builder.Append(UpdateImageCollectionDocuments.ToString());
                return true;
            }

            /// <summary>Serves as the default hash function.</summary>
            /// <returns>A hash code for the current object.</returns>
            public override int GetHashCode()
            {
                return ((((base.GetHashCode() * -1521134295 + EqualityComparer<Drarelix.Viper.Model.DocumentId>.Default.GetHashCode(DocumentId)) * -1521134295 + EqualityComparer<Drarelix.Viper.Model.NodeId>.Default.GetHashCode(NodeId)) * -1521134295 + EqualityComparer<global::Brirotra.FileSystemPath>.Default.GetHashCode(Path)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(UpdateImageCollectionDocuments));
            }

            /// <summary>Determines whether the specified <see cref="SetCompoundUnitDocumentImageCollectionNodeParentFolder"/> is equal to the current <see cref="SetCompoundUnitDocumentImageCollectionNodeParentFolder"/>.</summary>
            /// <param name="other">The other <see cref="SetCompoundUnitDocumentImageCollectionNodeParentFolder"/> to compare with the current <see cref="SetCompoundUnitDocumentImageCollectionNodeParentFolder"/> for equality.</param>
            /// <returns><see langword="true"/> when the specified <see cref="SetCompoundUnitDocumentImageCollectionNodeParentFolder"/> is equal to the current <see cref="SetCompoundUnitDocumentImageCollectionNodeParentFolder"/>, otherwise <see langword="false"/>.</returns>
            public bool Equals(SetCompoundUnitDocumentImageCollectionNodeParentFolder? other)
            {
                return
                    ReferenceEquals(this, other)
                    || (base.Equals(other)
                        && EqualityComparer<Drarelix.Viper.Model.DocumentId>.Default.Equals(DocumentId, other.DocumentId)
                        && EqualityComparer<Drarelix.Viper.Model.NodeId>.Default.Equals(NodeId, other.NodeId)
                        && EqualityComparer<global::Brirotra.FileSystemPath>.Default.Equals(Path, other.Path)
                        && EqualityComparer<bool>.Default.Equals(UpdateImageCollectionDocuments, other.UpdateImageCollectionDocuments));
            }

            /// <summary>Initializes a new record from a specified existing record of the same type.</summary>
            /// <param name="original">The existing record to copy.</param>
            private SetCompoundUnitDocumentImageCollectionNodeParentFolder(SetCompoundUnitDocumentImageCollectionNodeParentFolder original) : base(original)
            {
                DocumentId = original.DocumentId;
                NodeId = original.NodeId;
                Path = original.Path;
                UpdateImageCollectionDocuments = original.UpdateImageCollectionDocuments;
            }

            /// <summary>Deconstructs a record class by assigning its property values to corresponding variables.</summary>
            public void Deconstruct(out Drarelix.Viper.Model.DocumentId DocumentId, out Drarelix.Viper.Model.NodeId NodeId, out global::Brirotra.FileSystemPath Path, out bool UpdateImageCollectionDocuments)
            {
                DocumentId = this.DocumentId;
                NodeId = this.NodeId;
                Path = this.Path;
                UpdateImageCollectionDocuments = this.UpdateImageCollectionDocuments;
            }
        }

        /// <summary>Represents a message that when processed causes the selected camera of a node in a document to be updated to the specified camera.</summary>
        public sealed record class SetCompoundUnitDocumentImageCollectionSelectedCamera : Message
        {
            /// <summary>Gets an initializer-only property that returns the ID of the document to which the node belongs.</summary>
            public Drarelix.Viper.Model.DocumentId DocumentId { get; init; }

            /// <summary>Gets an initializer-only property that returns the ID of the node within the document whose selected camera is to be updated.</summary>
            public Drarelix.Viper.Model.NodeId NodeId { get; init; }

            /// <summary>Gets an initializer-only property that returns the ID of the camera that is to be selected for the specified node, or null to select no camera.</summary>
            public Drarelix.Viper.Model.HardwareDevices.Cameras.CameraId? CameraId { get; init; }

            /// <summary>Gets an initializer-only property that returns whether or not to update the documents of the image collection after updating the relevant node.</summary>
            public bool UpdateImageCollectionDocuments { get; init; }

            /// <summary>Initializes a new instance of the <see cref="SetCompoundUnitDocumentImageCollectionSelectedCamera"/> class.</summary>
            /// <param name="DocumentId">The document to which the node belongs.</param>
            /// <param name="NodeId">The ID of the node whose selected camera is to be updated.</param>
            /// <param name="CameraId">The ID of the camera that is to be selected for the specified node, or null to select no camera.</param>
            /// <param name="UpdateImageCollectionDocuments">Whether or not the documents of the image collection are to be updated after updating the relevant node.</param>
            public SetCompoundUnitDocumentImageCollectionSelectedCamera(Drarelix.Viper.Model.DocumentId DocumentId, Drarelix.Viper.Model.NodeId NodeId, Drarelix.Viper.Model.HardwareDevices.Cameras.CameraId? CameraId, bool UpdateImageCollectionDocuments) : base(_SetCompoundUnitDocumentImageCollectionSelectedCameraTag)
            {
                this.DocumentId = DocumentId;
                this.NodeId = NodeId;
                this.CameraId = CameraId;
                this.UpdateImageCollectionDocuments = UpdateImageCollectionDocuments;
            }

            /// <summary>Gets a type that is used to determine equality of instances.</summary>
            protected override Type EqualityContract => typeof(SetCompoundUnitDocumentImageCollectionSelectedCamera);

            /// <summary>Returns a string representation of the current <see cref="SetCompoundUnitDocumentImageCollectionSelectedCamera"/>.</summary>
            /// <returns>A string representation of the current <see cref="SetCompoundUnitDocumentImageCollectionSelectedCamera"/>.</returns>
            public override string ToString()
            {
                StringBuilder b = new();
                b.Append("SetCompoundUnitDocumentImageCollectionSelectedCamera");
                b.Append(" { ");
                if (PrintMembers(b)) {
                    b.Append(' ');
                }
                b.Append('}');
                return b.ToString();
            }

            /// <summary>Appends a string representation of the record to the specified builder.</summary>
            /// <returns>A value that indicates whether the string representation needs to be appended.</returns>
            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder)) {
                    builder.Append(", ");
                }
                builder.Append(nameof(DocumentId));
                builder.Append(" = ");
                builder.Append(DocumentId.ToString());
                builder.Append(", ");
                builder.Append(nameof(NodeId));
                builder.Append(" = ");
                builder.Append(NodeId.ToString());
                builder.Append(", ");
                builder.Append(nameof(CameraId));
                builder.Append(" = ");
                builder.Append(CameraId.ToString());
                builder.Append(", ");
                builder.Append(nameof(UpdateImageCollectionDocuments));
                builder.Append(" = ");
                builder.Append(UpdateImageCollectionDocuments.ToString());
                return true;
            }

            /// <summary>Serves as the default hash function.</summary>
            /// <returns>A hash code for the current object.</returns>
            public override int GetHashCode()
            {
                return ((((base.GetHashCode() * -1521134295 + EqualityComparer<Drarelix.Viper.Model.DocumentId>.Default.GetHashCode(DocumentId)) * -1521134295 + EqualityComparer<Drarelix.Viper.Model.NodeId>.Default.GetHashCode(NodeId)) * -1521134295 + EqualityComparer<Drarelix.Viper.Model.HardwareDevices.Cameras.CameraId?>.Default.GetHashCode(CameraId)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(UpdateImageCollectionDocuments));
            }

            /// <summary>Determines whether the specified <see cref="SetCompoundUnitDocumentImageCollectionSelectedCamera"/> is equal to the current <see cref="SetCompoundUnitDocumentImageCollectionSelectedCamera"/>.</summary>
            /// <param name="other">The other <see cref="SetCompoundUnitDocumentImageCollectionSelectedCamera"/> to compare with the current <see cref="SetCompoundUnitDocumentImageCollectionSelectedCamera"/> for equality.</param>
            /// <returns><see langword="true"/> when the specified <see cref="SetCompoundUnitDocumentImageCollectionSelectedCamera"/> is equal to the current <see cref="SetCompoundUnitDocumentImageCollectionSelectedCamera"/>, otherwise <see langword="false"/>.</returns>
            public bool Equals(SetCompoundUnitDocumentImageCollectionSelectedCamera? other)
            {
                return
                    ReferenceEquals(this, other)
                    || (base.Equals(other)
                        && EqualityComparer<Drarelix.Viper.Model.DocumentId>.Default.Equals(DocumentId, other.DocumentId)
                        && EqualityComparer<Drarelix.Viper.Model.NodeId>.Default.Equals(NodeId, other.NodeId)
                        && EqualityComparer<Drarelix.Viper.Model.HardwareDevices.Cameras.CameraId?>.Default.Equals(CameraId, other.CameraId)
                        && EqualityComparer<bool>.Default.Equals(UpdateImageCollectionDocuments, other.UpdateImageCollectionDocuments));
            }

            /// <summary>Initializes a new record from a specified existing record of the same type.</summary>
            /// <param name="original">The existing record to copy.</param>
            private SetCompoundUnitDocumentImageCollectionSelectedCamera(SetCompoundUnitDocumentImageCollectionSelectedCamera original) : base(original)
            {
                DocumentId = original.DocumentId;
                NodeId = original.NodeId;
                CameraId = original.CameraId;
                UpdateImageCollectionDocuments = original.UpdateImageCollectionDocuments;
            }

            /// <summary>Deconstructs a record class by assigning its property values to corresponding variables.</summary>
            public void Deconstruct(out Drarelix.Viper.Model.DocumentId DocumentId, out Drarelix.Viper.Model.NodeId NodeId, out Drarelix.Viper.Model.HardwareDevices.Cameras.CameraId? CameraId, out bool UpdateImageCollectionDocuments)
            {
                DocumentId = this.DocumentId;
                NodeId = this.NodeId;
                CameraId = this.CameraId;
                UpdateImageCollectionDocuments = this.UpdateImageCollectionDocuments;
            }
        }

        /// <summary>Represents a message that when processed causes the value of the specified connector to be assigned the specified boolean value.</summary>
        public sealed record class SetConnectorBoolValue : Message
        {
            /// <summary>Gets an initializer-only property that returns the ID of the connector that is to be assigned the specified boolean value.</summary>
            public Drarelix.Viper.Model.ConnectorId ConnectorId { get; init; }

            /// <summary>Gets an initializer-only property that returns the value that the connector is to be assigned.</summary>
            public bool Value { get; init; }

            /// <summary>Initializes a new instance of the <see cref="SetConnectorBoolValue"/> class.</summary>
            /// <param name="ConnectorId">The ID of the connector that is to be assigned the specified boolean value.</param>
            /// <param name="Value">The value that the connector is to be assigned.</param>
            public SetConnectorBoolValue(Drarelix.Viper.Model.ConnectorId ConnectorId, bool Value) : base(_SetConnectorBoolValueTag)
            {
                this.ConnectorId = ConnectorId;
                this.Value = Value;
            }

            /// <summary>Gets a type that is used to determine equality of instances.</summary>
            protected override Type EqualityContract => typeof(SetConnectorBoolValue);

            /// <summary>Returns a string representation of the current <see cref="SetConnectorBoolValue"/>.</summary>
            /// <returns>A string representation of the current <see cref="SetConnectorBoolValue"/>.</returns>
            public override string ToString()
            {
                StringBuilder b = new();
                b.Append("SetConnectorBoolValue");
                b.Append(" { ");
                if (PrintMembers(b)) {
                    b.Append(' ');
                }
                b.Append('}');
                return b.ToString();
            }

            /// <summary>Appends a string representation of the record to the specified builder.</summary>
            /// <returns>A value that indicates whether the string representation needs to be appended.</returns>
            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder)) {
                    builder.Append(", ");
                }
                builder.Append(nameof(ConnectorId));
                builder.Append(" = ");
                builder.Append(ConnectorId.ToString());
                builder.Append(", ");
                builder.Append(nameof(Value));
                builder.Append(" = ");
                builder.Append(Value.ToString());
                return true;
            }

            /// <summary>Serves as the default hash function.</summary>
            /// <returns>A hash code for the current object.</returns>
            public override int GetHashCode()
            {
                return ((base.GetHashCode() * -1521134295 + EqualityComparer<Drarelix.Viper.Model.ConnectorId>.Default.GetHashCode(ConnectorId)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(Value));
            }

            /// <summary>Determines whether the specified <see cref="SetConnectorBoolValue"/> is equal to the current <see cref="SetConnectorBoolValue"/>.</summary>
            /// <param name="other">The other <see cref="SetConnectorBoolValue"/> to compare with the current <see cref="SetConnectorBoolValue"/> for equality.</param>
            /// <returns><see langword="true"/> when the specified <see cref="SetConnectorBoolValue"/> is equal to the current <see cref="SetConnectorBoolValue"/>, otherwise <see langword="false"/>.</returns>
            public bool Equals(SetConnectorBoolValue? other)
            {
                return
                    ReferenceEquals(this, other)
                    || (base.Equals(other)
                        && EqualityComparer<Drarelix.Viper.Model.ConnectorId>.Default.Equals(ConnectorId, other.ConnectorId)
                        && EqualityComparer<bool>.Default.Equals(Value, other.Value));
            }

            /// <summary>Initializes a new record from a specified existing record of the same type.</summary>
            /// <param name="original">The existing record to copy.</param>
            private SetConnectorBoolValue(SetConnectorBoolValue original) : base(original)
            {
                ConnectorId = original.ConnectorId;
                Value = original.Value;
            }

            /// <summary>Deconstructs a record class by assigning its property values to corresponding variables.</summary>
            public void Deconstruct(out Drarelix.Viper.Model.ConnectorId ConnectorId, out bool Value)
            {
                ConnectorId = this.ConnectorId;
                Value = this.Value;
            }
        }

        /// <summary>Represents a message that when processed causes the value of the specified connector to be assigned the specified value.</summary>
        public sealed record class SetConnectorDirectoryReferenceValue : Message
        {
            /// <summary>Gets an initializer-only property that returns the ID of the connector that is to be assigned the specified value.</summary>
            public Drarelix.Viper.Model.ConnectorId ConnectorId { get; init; }

            /// <summary>Gets an initializer-only property that returns the value that the connector is to be assigned.</summary>
            public string? Value { get; init; }

            /// <summary>Initializes a new instance of the <see cref="SetConnectorDirectoryReferenceValue"/> class.</summary>
            /// <param name="ConnectorId">The ID of the connector that is to be assigned the specified value.</param>
            /// <param name="Value">The value that the connector is to be assigned.</param>
            public SetConnectorDirectoryReferenceValue(Drarelix.Viper.Model.ConnectorId ConnectorId, string? Value) : base(_SetConnectorDirectoryReferenceValueTag)
            {
                this.ConnectorId = ConnectorId;
                this.Value = Value;
            }

            /// <summary>Gets a type that is used to determine equality of instances.</summary>
            protected override Type EqualityContract => typeof(SetConnectorDirectoryReferenceValue);

            /// <summary>Returns a string representation of the current <see cref="SetConnectorDirectoryReferenceValue"/>.</summary>
            /// <returns>A string representation of the current <see cref="SetConnectorDirectoryReferenceValue"/>.</returns>
            public override string ToString()
            {
                StringBuilder b = new();
                b.Append("SetConnectorDirectoryReferenceValue");
                b.Append(" { ");
                if (PrintMembers(b)) {
                    b.Append(' ');
                }
                b.Append('}');
                return b.ToString();
            }

            /// <summary>Appends a string representation of the record to the specified builder.</summary>
            /// <returns>A value that indicates whether the string representation needs to be appended.</returns>
            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder)) {
                    builder.Append(", ");
                }
                builder.Append(nameof(ConnectorId));
                builder.Append(" = ");
                builder.Append(ConnectorId.ToString());
                builder.Append(", ");
                builder.Append(nameof(Value));
                builder.Append(" = ");
                builder.Append((object?)Value);
                return true;
            }

            /// <summary>Serves as the default hash function.</summary>
            /// <returns>A hash code for the current object.</returns>
            public override int GetHashCode()
            {
                return ((base.GetHashCode() * -1521134295 + EqualityComparer<Drarelix.Viper.Model.ConnectorId>.Default.GetHashCode(ConnectorId)) * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(Value));
            }

            /// <summary>Determines whether the specified <see cref="SetConnectorDirectoryReferenceValue"/> is equal to the current <see cref="SetConnectorDirectoryReferenceValue"/>.</summary>
            /// <param name="other">The other <see cref="SetConnectorDirectoryReferenceValue"/> to compare with the current <see cref="SetConnectorDirectoryReferenceValue"/> for equality.</param>
            /// <returns><see langword="true"/> when the specified <see cref="SetConnectorDirectoryReferenceValue"/> is equal to the current <see cref="SetConnectorDirectoryReferenceValue"/>, otherwise <see langword="false"/>.</returns>
            public bool Equals(SetConnectorDirectoryReferenceValue? other)
            {
                return
                    ReferenceEquals(this, other)
                    || (base.Equals(other)
                        && EqualityComparer<Drarelix.Viper.Model.ConnectorId>.Default.Equals(ConnectorId, other.ConnectorId)
                        && EqualityComparer<string?>.Default.Equals(Value, other.Value));
            }

            /// <summary>Initializes a new record from a specified existing record of the same type.</summary>
            /// <param name="original">The existing record to copy.</param>
            private SetConnectorDirectoryReferenceValue(SetConnectorDirectoryReferenceValue original) : base(original)
            {
                ConnectorId = original.ConnectorId;
                Value = original.Value;
            }

            /// <summary>Deconstructs a record class by assigning its property values to corresponding variables.</summary>
            public void Deconstruct(out Drarelix.Viper.Model.ConnectorId ConnectorId, out string? Value)
            {
                ConnectorId = this.ConnectorId;
                Value = this.Value;
            }
        }

        /// <summary>Represents a message that when processed causes the value of the specified connector to be assigned the specified number.</summary>
        public sealed record class SetConnectorDoubleValue : Message
        {
            /// <summary>Gets an initializer-only property that returns the ID of the connector that is to be assigned the specified number.</summary>
            public Drarelix.Viper.Model.ConnectorId ConnectorId { get; init; }

            /// <summary>Gets an initializer-only property that returns the value that the connector is to be assigned.</summary>
            public double Value { get; init; }

            /// <summary>Initializes a new instance of the <see cref="SetConnectorDoubleValue"/> class.</summary>
            /// <param name="ConnectorId">The ID of the connector that is to be assigned the specified number.</param>
            /// <param name="Value">The value that the connector is to be assigned.</param>
            public SetConnectorDoubleValue(Drarelix.Viper.Model.ConnectorId ConnectorId, double Value) : base(_SetConnectorDoubleValueTag)
            {
                this.ConnectorId = ConnectorId;
                this.Value = Value;
            }

            /// <summary>Gets a type that is used to determine equality of instances.</summary>
            protected override Type EqualityContract => typeof(SetConnectorDoubleValue);

            /// <summary>Returns a string representation of the current <see cref="SetConnectorDoubleValue"/>.</summary>
            /// <returns>A string representation of the current <see cref="SetConnectorDoubleValue"/>.</returns>
            public override string ToString()
            {
                StringBuilder b = new();
                b.Append("SetConnectorDoubleValue");
                b.Append(" { ");
                if (PrintMembers(b)) {
                    b.Append(' ');
                }
                b.Append('}');
                return b.ToString();
            }

            /// <summary>Appends a string representation of the record to the specified builder.</summary>
            /// <returns>A value that indicates whether the string representation needs to be appended.</returns>
            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder)) {
                    builder.Append(", ");
                }
                builder.Append(nameof(ConnectorId));
                builder.Append(" = ");
                builder.Append(ConnectorId.ToString());
                builder.Append(", ");
                builder.Append(nameof(Value));
                builder.Append(" = ");
                builder.Append(Value.ToString());
                return true;
            }

            /// <summary>Serves as the default hash function.</summary>
            /// <returns>A hash code for the current object.</returns>
            public override int GetHashCode()
            {
                return ((base.GetHashCode() * -1521134295 + EqualityComparer<Drarelix.Viper.Model.ConnectorId>.Default.GetHashCode(ConnectorId)) * -1521134295 + EqualityComparer<double>.Default.GetHashCode(Value));
            }

            /// <summary>Determines whether the specified <see cref="SetConnectorDoubleValue"/> is equal to the current <see cref="SetConnectorDoubleValue"/>.</summary>
            /// <param name="other">The other <see cref="SetConnectorDoubleValue"/> to compare with the current <see cref="SetConnectorDoubleValue"/> for equality.</param>
            /// <returns><see langword="true"/> when the specified <see cref="SetConnectorDoubleValue"/> is equal to the current <see cref="SetConnectorDoubleValue"/>, otherwise <see langword="false"/>.</returns>
            public bool Equals(SetConnectorDoubleValue? other)
            {
                return
                    ReferenceEquals(this, other)
                    || (base.Equals(other)
                        && EqualityComparer<Drarelix.Viper.Model.ConnectorId>.Default.Equals(ConnectorId, other.ConnectorId)
                        && EqualityComparer<double>.Default.Equals(Value, other.Value));
            }

            /// <summary>Initializes a new record from a specified existing record of the same type.</summary>
            /// <param name="original">The existing record to copy.</param>
            private SetConnectorDoubleValue(SetConnectorDoubleValue original) : base(original)
            {
                ConnectorId = original.ConnectorId;
                Value = original.Value;
            }

            /// <summary>Deconstructs a record class by assigning its property values to corresponding variables.</summary>
            public void Deconstruct(out Drarelix.Viper.Model.ConnectorId ConnectorId, out double Value)
            {
                ConnectorId = this.ConnectorId;
                Value = this.Value;
            }
        }

        /// <summary>Represents a message that when processed causes the value of the specified connector to be assigned the specified value.</summary>
        public sealed partial record class SetConnectorFileReferenceValue : Message
        {
            /// <summary>Gets an initializer-only property that returns the ID of the connector that is to be assigned the specified value.</summary>
            public Drarelix.Viper.Model.ConnectorId ConnectorId { get; init; } = ConnectorId;

            /// <summary>Gets an initializer-only property that returns the value that the connector is to be assigned.</summary>
            public string? Value { get; init; } = Value;

            /// <summary>Gets a type that is used to determine equality of instances.</summary>
            protected override Type EqualityContract => typeof(SetConnectorFileReferenceValue);

            /// <summary>Returns a string representation of the current <see cref="SetConnectorFileReferenceValue"/>.</summary>
            /// <returns>A string representation of the current <see cref="SetConnectorFileReferenceValue"/>.</returns>
            public override string ToString()
            {
                StringBuilder b = new();
                b.Append("SetConnectorFileReferenceValue");
                b.Append(" { ");
                if (PrintMembers(b)) {
                    b.Append(' ');
                }
                b.Append('}');
                return b.ToString();
            }

            /// <summary>Appends a string representation of the record to the specified builder.</summary>
            /// <returns>A value that indicates whether the string representation needs to be appended.</returns>
            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder)) {
                    builder.Append(", ");
                }
                builder.Append(nameof(ConnectorId));
                builder.Append(" = ");
                builder.Append(ConnectorId.ToString());
                builder.Append(", ");
                builder.Append(nameof(Value));
                builder.Append(" = ");
                builder.Append((object?)Value);
                return true;
            }

            /// <summary>Serves as the default hash function.</summary>
            /// <returns>A hash code for the current object.</returns>
            public override int GetHashCode()
            {
                return ((base.GetHashCode() * -1521134295 + EqualityComparer<Drarelix.Viper.Model.ConnectorId>.Default.GetHashCode(ConnectorId)) * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(Value));
            }
        }
    }
}

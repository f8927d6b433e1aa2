/*
 * Defines the closed set of requests the UI can send to the core: an abstract record with one
 * nested sealed record per kind, each holding its payload in init-only properties set by its
 * constructor. Every kind passes a fixed integer through the private base constructor (the
 * constants 1 to 29, or -1 for RaiseEvent), so the kind can be read from _Tag as well as from the
 * runtime type. Each nested record overrides ToString and PrintMembers so its text starts with its
 * own name and lists _Tag before its own members. All but the two payload-free kinds add a
 * Deconstruct whose out order matches their constructor, for use in positional patterns.
 */
using Brirotra;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Text;

namespace Drarelix.Viper.Core
{
    /// <summary>
    /// Defines a command from the UI to the core.
    /// </summary>
    public abstract record Command
    {
        /// <summary>
        /// The constructor is private, so only records declared inside Command can chain to it and
        /// choose a tag. Each nested record passes exactly one constant (or -1), which keeps the
        /// tag and the runtime type in step for every instance built through a constructor.
        /// </summary>
        private Command(int _tag)
        {
            // The tag is stored once here. No nested record touches it again, and it has no
            // setter, so it cannot drift from the kind afterwards.
            this._Tag = _tag;
        }

        /// <summary>
        /// _Tag has neither set nor init, so a with expression copies it unchanged. For example,
        /// "reset with { BoardId = other }" on a ResetBoard with _Tag 2 gives a new ResetBoard that
        /// still has _Tag 2. As a record member, its backing value also takes part in the record's
        /// built-in Equals and GetHashCode.
        /// </summary>
        public int _Tag { get; }

        /// <summary>
        /// Produces "Command { _Tag = n }". Every nested record replaces this with the same layout
        /// under its own name, so only the name at the front differs between kinds.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("Command");
            stringBuilder.Append(" { ");
            // The space before '}' is written only when PrintMembers reports that it wrote
            // members. The base always reports true, so in practice the output always ends in "
            // }".
            if (PrintMembers(stringBuilder))
            {
                stringBuilder.Append(' ');
            }
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Writes only "_Tag = n" and always returns true. Overrides rely on that return value to
        /// decide whether to write ", " before their own first member, so returning false here
        /// would glue the tag to the next member's name.
        /// </summary>
        protected virtual bool PrintMembers(StringBuilder builder)
        {
            builder.Append("_Tag = ");
            // int.ToString is used, so -1 prints with its sign, for example "_Tag = -1" for
            // RaiseEvent.
            builder.Append(_Tag.ToString());
            return true;
        }

        /// <summary>
        /// Tag values for the nested kinds, one constant per kind counting up from 1. RaiseEvent
        /// has no constant and uses -1 instead. The values must stay distinct: a value shared by
        /// two kinds would leave _Tag unable to tell them apart.
        /// </summary>
        public const int _GetAvailableBoardsTag = 1;

        public const int _ResetBoardTag = 2;

        public const int _CompileCCodeAsyncTag = 3;

        public const int _DeleteBinaryTag = 4;

        public const int _RunCodeAsyncTag = 5;

        public const int _DeserializePastedGraphDataAsyncTag = 6;

        public const int _SerializeCopiedGraphDataAsyncTag = 7;

        /// <summary>
        /// Cut (8) and copy (7) have identical payloads, so these two constants and the runtime
        /// types are the only things separating them.
        /// </summary>
        public const int _SerializeCutGraphDataAsyncTag = 8;

        public const int _GenerateCodeAsyncTag = 9;

        public const int _SaveCodeFilesAsyncTag = 10;

        public const int _LoadImageDevicesTag = 11;

        public const int _LoadImageSessionsTag = 12;

        public const int _CreateNativeUnitAsyncTag = 13;

        public const int _LoadH5FileAsUnitAsyncTag = 14;

        public const int _LoadProjectAsyncTag = 15;

        public const int _LoadProjectDefinitionAsyncTag = 16;

        public const int _LoadProjectUnitAsyncTag = 17;

        public const int _SaveNewUnitAsyncTag = 18;

        public const int _SaveProjectDefinitionAsyncTag = 19;

        public const int _SaveUnitDocumentAsyncTag = 20;

        public const int _DeployAndRunRemoteServerAsyncTag = 21;

        public const int _SaveRemoteServerAsyncTag = 22;

        public const int _LoadBuiltInUnitLibrariesAsyncTag = 23;

        public const int _LoadUnitLibrariesAsyncTag = 24;

        public const int _ExecuteUiCommandAsyncTag = 25;

        public const int _UpdateUnitUiAsyncTag = 26;

        public const int _CancelBackgroundTaskTag = 27;

        public const int _LinkNewProjectAsyncTag = 28;

        /// <summary>
        /// 29 is the highest tag in use. A new kind needs a new unused value and its own nested
        /// record that passes it to the base constructor.
        /// </summary>
        public const int _LinkProjectAsyncTag = 29;

        /// <summary>
        /// Wraps an Event as a command. It is the only kind whose tag, -1, lies outside the 1..29
        /// range of the constants, so any table or switch keyed on those constants has no entry for
        /// it and must handle it separately.
        /// </summary>
        public sealed record RaiseEvent : Command
        {
            /// <summary>
            /// The parameter and the property share the name and the type Event. In the body,
            /// this.Event is the property and the bare Event is the parameter.
            /// </summary>
            public RaiseEvent(Event Event) : base(-1)
            {
                this.Event = Event;
            }

            public Event Event { get; init; }

            /// <summary>
            /// For an event whose own text is E, the result is "RaiseEvent { _Tag = -1, Event = E
            /// }".
            /// </summary>
            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("RaiseEvent");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                // base.PrintMembers always returns true, so the ", " between "_Tag = -1" and
                // "Event = " is always written. Every other override below follows the same
                // pattern.
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("Event = ");
                // Appended as an object, so StringBuilder uses the event's own ToString. A null
                // Event adds nothing after "Event = ".
                builder.Append(Event);
                return true;
            }

            /// <summary>
            /// Lets a positional pattern such as RaiseEvent(var e) take out the wrapped event. Like
            /// every Deconstruct here, it does not yield _Tag.
            /// </summary>
            public void Deconstruct(out Event Event)
            {
                Event = this.Event;
            }
        }

        /// <summary>
        /// Carries no payload, only tag 1. Record equality compares the runtime type and _Tag, so
        /// any two instances are equal and have the same hash code.
        /// </summary>
        public sealed record GetAvailableBoards : Command
        {
            /// <summary>
            /// Passes the named constant rather than a literal, so renumbering the constant moves
            /// this kind with it.
            /// </summary>
            public GetAvailableBoards() : base(_GetAvailableBoardsTag)
            {
            }

            /// <summary>
            /// Always yields "GetAvailableBoards { _Tag = 1 }", because the only member printed is
            /// the tag.
            /// </summary>
            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("GetAvailableBoards");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            /// <summary>
            /// Adds nothing to the base output. With no own members there is also no Deconstruct,
            /// so a type pattern is the way to match this kind.
            /// </summary>
            protected override bool PrintMembers(StringBuilder builder)
            {
                return base.PrintMembers(builder);
            }
        }

        /// <summary>
        /// Carries a single BoardId (tag 2). BoardId is the only member, so two ResetBoard values
        /// are equal exactly when their BoardIds compare equal.
        /// </summary>
        public sealed record ResetBoard : Command
        {
            public ResetBoard(BoardId BoardId) : base(_ResetBoardTag)
            {
                this.BoardId = BoardId;
            }

            public BoardId BoardId { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("ResetBoard");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("BoardId = ");
                // The id's own ToString text follows "BoardId = ", for example "ResetBoard { _Tag
                // = 2, BoardId = b }" when the id prints as b.
                builder.Append(BoardId.ToString());
                return true;
            }

            /// <summary>
            /// A one-element positional pattern needs the type name, as in ResetBoard(var id).
            /// Without the type name, a single parenthesized pattern is read as grouping, not
            /// deconstruction.
            /// </summary>
            public void Deconstruct(out BoardId BoardId)
            {
                BoardId = this.BoardId;
            }
        }

        /// <summary>
        /// Carries source text, a sequence of CodePackage values and a BackgroundTaskId (tag 3).
        /// CancelBackgroundTask takes the same BackgroundTaskId type, which is how its payload
        /// matches one of these commands.
        /// </summary>
        public sealed record CompileCCodeAsync : Command
        {
            public CompileCCodeAsync(string Code, IEnumerable<CodePackage> CodePackages, BackgroundTaskId TaskId) : base(_CompileCCodeAsyncTag)
            {
                this.Code = Code;
                // The given sequence is stored as is, not copied. A lazy sequence would be
                // enumerated afresh by each reader, and record equality compares it with the
                // default comparer, which for most collection types means by reference, not by
                // items.
                this.CodePackages = CodePackages;
                this.TaskId = TaskId;
            }

            public string Code { get; init; }

            public IEnumerable<CodePackage> CodePackages { get; init; }

            /// <summary>
            /// Like every init property here, TaskId can be replaced only through a with
            /// expression. For example, "cmd with { TaskId = t2 }" gives a new CompileCCodeAsync
            /// with tag 3 and the same Code and CodePackages references.
            /// </summary>
            public BackgroundTaskId TaskId { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("CompileCCodeAsync");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("Code = ");
                // The whole Code text is embedded, so the length of ToString output grows with the
                // size of the source, and line breaks in the code appear in the text.
                builder.Append(Code);
                builder.Append(", CodePackages = ");
                // Appended as an object, so the output shows whatever the sequence's ToString
                // returns. For common collection types that is the type name, not the items.
                builder.Append(CodePackages);
                builder.Append(", TaskId = ");
                builder.Append(TaskId.ToString());
                return true;
            }

            /// <summary>
            /// Outputs follow the constructor order (Code, CodePackages, TaskId), so
            /// CompileCCodeAsync(var c, var p, var t) binds them in that order.
            /// </summary>
            public void Deconstruct(out string Code, out IEnumerable<CodePackage> CodePackages, out BackgroundTaskId TaskId)
            {
                Code = this.Code;
                CodePackages = this.CodePackages;
                TaskId = this.TaskId;
            }
        }

        /// <summary>
        /// Carries one FileSystemPath named Path (tag 4) and nothing else, no task id.
        /// </summary>
        public sealed record DeleteBinary : Command
        {
            public DeleteBinary(FileSystemPath Path) : base(_DeleteBinaryTag)
            {
                this.Path = Path;
            }

            public FileSystemPath Path { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("DeleteBinary");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("Path = ");
                // The path's own ToString text is printed, for example "DeleteBinary { _Tag = 4,
                // Path = p }".
                builder.Append(Path.ToString());
                return true;
            }

            public void Deconstruct(out FileSystemPath Path)
            {
                Path = this.Path;
            }
        }

        /// <summary>
        /// Holds a GraphExecutionContext, a FileSystemPath named ServerPath and a BackgroundTaskId
        /// (tag 5). Deconstruct returns them in that order.
        /// </summary>
        public sealed record RunCodeAsync : Command
        {
            public RunCodeAsync(GraphExecutionContext ExecutionContext, FileSystemPath ServerPath, BackgroundTaskId TaskId) : base(_RunCodeAsyncTag)
            {
                this.ExecutionContext = ExecutionContext;
                this.ServerPath = ServerPath;
                this.TaskId = TaskId;
            }

            public GraphExecutionContext ExecutionContext { get; init; }

            public FileSystemPath ServerPath { get; init; }

            public BackgroundTaskId TaskId { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("RunCodeAsync");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("ExecutionContext = ");
                // The context is appended as an object, so its text comes from its own ToString,
                // and a null context adds nothing.
                builder.Append(ExecutionContext);
                builder.Append(", ServerPath = ");
                builder.Append(ServerPath.ToString());
                builder.Append(", TaskId = ");
                builder.Append(TaskId.ToString());
                return true;
            }

            /// <summary>
            /// The three outputs have different types, so a positional pattern with the wrong order
            /// fails to compile rather than binding the wrong value.
            /// </summary>
            public void Deconstruct(out GraphExecutionContext ExecutionContext, out FileSystemPath ServerPath, out BackgroundTaskId TaskId)
            {
                ExecutionContext = this.ExecutionContext;
                ServerPath = this.ServerPath;
                TaskId = this.TaskId;
            }
        }

        /// <summary>
        /// Holds the target DocumentId, an XML string, a Point named Position and the owning UnitId
        /// (tag 6).
        /// </summary>
        public sealed record DeserializePastedGraphDataAsync : Command
        {
            public DeserializePastedGraphDataAsync(DocumentId DocumentId, string Xml, Point Position, UnitId OwnerUnitId) : base(_DeserializePastedGraphDataAsyncTag)
            {
                this.DocumentId = DocumentId;
                // The XML string is stored as given. Nothing here parses or checks it, so a
                // malformed or empty string still makes a valid command.
                this.Xml = Xml;
                this.Position = Position;
                this.OwnerUnitId = OwnerUnitId;
            }

            public DocumentId DocumentId { get; init; }

            public string Xml { get; init; }

            public Point Position { get; init; }

            public UnitId OwnerUnitId { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("DeserializePastedGraphDataAsync");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("DocumentId = ");
                builder.Append(DocumentId.ToString());
                builder.Append(", Xml = ");
                // The XML text is embedded in full, so a large paste gives a long ToString result.
                // A null Xml adds nothing after "Xml = ".
                builder.Append(Xml);
                builder.Append(", Position = ");
                builder.Append(Position.ToString());
                builder.Append(", OwnerUnitId = ");
                builder.Append(OwnerUnitId.ToString());
                return true;
            }

            /// <summary>
            /// Order is DocumentId, Xml, Position, OwnerUnitId, matching the constructor.
            /// </summary>
            public void Deconstruct(out DocumentId DocumentId, out string Xml, out Point Position, out UnitId OwnerUnitId)
            {
                DocumentId = this.DocumentId;
                Xml = this.Xml;
                Position = this.Position;
                OwnerUnitId = this.OwnerUnitId;
            }
        }

        /// <summary>
        /// Has the same two members, in the same order, as SerializeCutGraphDataAsync, and differs
        /// only in type and tag (7 against 8). Record equality also compares the runtime type, so a
        /// copy command and a cut command with the same DocumentId and data are never equal.
        /// </summary>
        public sealed record SerializeCopiedGraphDataAsync : Command
        {
            public SerializeCopiedGraphDataAsync(DocumentId DocumentId, GraphClipboardData GraphClipboardData) : base(_SerializeCopiedGraphDataAsyncTag)
            {
                this.DocumentId = DocumentId;
                this.GraphClipboardData = GraphClipboardData;
            }

            public DocumentId DocumentId { get; init; }

            public GraphClipboardData GraphClipboardData { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("SerializeCopiedGraphDataAsync");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("DocumentId = ");
                builder.Append(DocumentId.ToString());
                builder.Append(", GraphClipboardData = ");
                // GraphClipboardData is appended as an object, so the output shows its own
                // ToString text.
                builder.Append(GraphClipboardData);
                return true;
            }

            public void Deconstruct(out DocumentId DocumentId, out GraphClipboardData GraphClipboardData)
            {
                DocumentId = this.DocumentId;
                GraphClipboardData = this.GraphClipboardData;
            }
        }

        /// <summary>
        /// Declared separately from SerializeCopiedGraphDataAsync, with tag 8, so a member added to
        /// one is not added to the other, and a positional pattern for one never matches the other.
        /// </summary>
        public sealed record SerializeCutGraphDataAsync : Command
        {
            public SerializeCutGraphDataAsync(DocumentId DocumentId, GraphClipboardData GraphClipboardData) : base(_SerializeCutGraphDataAsyncTag)
            {
                this.DocumentId = DocumentId;
                this.GraphClipboardData = GraphClipboardData;
            }

            public DocumentId DocumentId { get; init; }

            public GraphClipboardData GraphClipboardData { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("SerializeCutGraphDataAsync");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("DocumentId = ");
                builder.Append(DocumentId.ToString());
                builder.Append(", GraphClipboardData = ");
                builder.Append(GraphClipboardData);
                return true;
            }

            /// <summary>
            /// Same out signature as the copy command. A switch must test the type (or the tag) to
            /// pick between them.
            /// </summary>
            public void Deconstruct(out DocumentId DocumentId, out GraphClipboardData GraphClipboardData)
            {
                DocumentId = this.DocumentId;
                GraphClipboardData = this.GraphClipboardData;
            }
        }

        /// <summary>
        /// The widest payload here: seven constructor values in fixed order, with OutputDirectory
        /// the only member declared nullable (tag 9). The output name and directory come in the
        /// order file name, then directory, which is the reverse of SaveCodeFilesAsync.
        /// </summary>
        public sealed record GenerateCodeAsync : Command
        {
            public GenerateCodeAsync(Project Project, Model.HardwareDevices.Hardware Hardware, Unit Unit, CodeGenerationConfig Config, string OutputFileName, FileSystemPath? OutputDirectory, BackgroundTaskId TaskId) : base(_GenerateCodeAsyncTag)
            {
                this.Project = Project;
                this.Hardware = Hardware;
                this.Unit = Unit;
                this.Config = Config;
                this.OutputFileName = OutputFileName;
                // OutputDirectory is declared with ?, so a caller may leave it empty. The other
                // six values carry no such annotation.
                this.OutputDirectory = OutputDirectory;
                this.TaskId = TaskId;
            }

            public Project Project { get; init; }

            public Model.HardwareDevices.Hardware Hardware { get; init; }

            public Unit Unit { get; init; }

            public CodeGenerationConfig Config { get; init; }

            public string OutputFileName { get; init; }

            public FileSystemPath? OutputDirectory { get; init; }

            public BackgroundTaskId TaskId { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("GenerateCodeAsync");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("Project = ");
                builder.Append(Project);
                builder.Append(", Hardware = ");
                builder.Append(Hardware);
                builder.Append(", Unit = ");
                builder.Append(Unit);
                builder.Append(", Config = ");
                builder.Append(Config);
                builder.Append(", OutputFileName = ");
                builder.Append(OutputFileName);
                builder.Append(", OutputDirectory = ");
                // ToString is called on the nullable directory directly, so the printed text for
                // an absent directory depends on what FileSystemPath? does for a missing value.
                builder.Append(OutputDirectory.ToString());
                builder.Append(", TaskId = ");
                builder.Append(TaskId.ToString());
                return true;
            }

            /// <summary>
            /// Seven outputs in constructor order. A positional pattern must list all seven, using
            /// discards for those it does not need.
            /// </summary>
            public void Deconstruct(out Project Project, out Model.HardwareDevices.Hardware Hardware, out Unit Unit, out CodeGenerationConfig Config, out string OutputFileName, out FileSystemPath? OutputDirectory, out BackgroundTaskId TaskId)
            {
                Project = this.Project;
                Hardware = this.Hardware;
                Unit = this.Unit;
                Config = this.Config;
                OutputFileName = this.OutputFileName;
                OutputDirectory = this.OutputDirectory;
                TaskId = this.TaskId;
            }
        }

        /// <summary>
        /// Pairs a directory and a base file name with an immutable list of CodeFile items and a
        /// BackgroundTaskId (tag 10). Here the directory comes first, the reverse of
        /// GenerateCodeAsync; their types differ, so swapping them at a call site will not compile.
        /// </summary>
        public sealed record SaveCodeFilesAsync : Command
        {
            public SaveCodeFilesAsync(FileSystemPath OutputDirectory, string OutputFileName, IImmutableList<CodeFile> CodeFiles, BackgroundTaskId TaskId) : base(_SaveCodeFilesAsyncTag)
            {
                this.OutputDirectory = OutputDirectory;
                this.OutputFileName = OutputFileName;
                // IImmutableList implementations cannot be changed through the interface, so the
                // files held here stay the same after construction, but record equality still
                // compares the list reference, not its items.
                this.CodeFiles = CodeFiles;
                this.TaskId = TaskId;
            }

            public FileSystemPath OutputDirectory { get; init; }

            public string OutputFileName { get; init; }

            public IImmutableList<CodeFile> CodeFiles { get; init; }

            public BackgroundTaskId TaskId { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("SaveCodeFilesAsync");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("OutputDirectory = ");
                builder.Append(OutputDirectory.ToString());
                builder.Append(", OutputFileName = ");
                builder.Append(OutputFileName);
                builder.Append(", CodeFiles = ");
                // The list is appended as an object, so its own ToString appears, not each
                // CodeFile.
                builder.Append(CodeFiles);
                builder.Append(", TaskId = ");
                builder.Append(TaskId.ToString());
                return true;
            }

            public void Deconstruct(out FileSystemPath OutputDirectory, out string OutputFileName, out IImmutableList<CodeFile> CodeFiles, out BackgroundTaskId TaskId)
            {
                OutputDirectory = this.OutputDirectory;
                OutputFileName = this.OutputFileName;
                CodeFiles = this.CodeFiles;
                TaskId = this.TaskId;
            }
        }

        /// <summary>
        /// Like GetAvailableBoards, it has no payload, only tag 11. Every instance is equal to
        /// every other and always prints "LoadImageDevices { _Tag = 11 }".
        /// </summary>
        public sealed record LoadImageDevices : Command
        {
            public LoadImageDevices() : base(_LoadImageDevicesTag)
            {
            }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("LoadImageDevices");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            /// <summary>
            /// Only the tag is printed, and there is no Deconstruct, since the record has no
            /// members of its own.
            /// </summary>
            protected override bool PrintMembers(StringBuilder builder)
            {
                return base.PrintMembers(builder);
            }
        }

        /// <summary>
        /// Holds a FileSystemPath named Directory and a DocumentId (tag 12), without a task id.
        /// </summary>
        public sealed record LoadImageSessions : Command
        {
            public LoadImageSessions(FileSystemPath Directory, DocumentId DocumentId) : base(_LoadImageSessionsTag)
            {
                this.Directory = Directory;
                this.DocumentId = DocumentId;
            }

            public FileSystemPath Directory { get; init; }

            public DocumentId DocumentId { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("LoadImageSessions");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("Directory = ");
                builder.Append(Directory.ToString());
                builder.Append(", DocumentId = ");
                builder.Append(DocumentId.ToString());
                return true;
            }

            /// <summary>
            /// Outputs come in the order Directory, then DocumentId, as in the constructor.
            /// </summary>
            public void Deconstruct(out FileSystemPath Directory, out DocumentId DocumentId)
            {
                Directory = this.Directory;
                DocumentId = this.DocumentId;
            }
        }

        /// <summary>
        /// Holds an optional ProjectId, a location, a unit name, a main method name and a bool
        /// named Open (tag 13). UnitName and MainMethodName are both strings, so swapping them at a
        /// call site still compiles; named arguments keep them apart.
        /// </summary>
        public sealed record CreateNativeUnitAsync : Command
        {
            public CreateNativeUnitAsync(ProjectId? ProjectId, FileSystemPath Location, string UnitName, string MainMethodName, bool Open) : base(_CreateNativeUnitAsyncTag)
            {
                // ProjectId is declared nullable, so a caller may pass none. No check here demands
                // one.
                this.ProjectId = ProjectId;
                this.Location = Location;
                this.UnitName = UnitName;
                this.MainMethodName = MainMethodName;
                this.Open = Open;
            }

            public ProjectId? ProjectId { get; init; }

            public FileSystemPath Location { get; init; }

            public string UnitName { get; init; }

            public string MainMethodName { get; init; }

            public bool Open { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("CreateNativeUnitAsync");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("ProjectId = ");
                builder.Append(ProjectId.ToString());
                builder.Append(", Location = ");
                builder.Append(Location.ToString());
                builder.Append(", UnitName = ");
                builder.Append(UnitName);
                builder.Append(", MainMethodName = ");
                builder.Append(MainMethodName);
                builder.Append(", Open = ");
                // bool.ToString prints "True" or "False", for example "Open = True".
                builder.Append(Open.ToString());
                return true;
            }

            /// <summary>
            /// Five outputs in constructor order. The two strings come out as UnitName, then
            /// MainMethodName.
            /// </summary>
            public void Deconstruct(out ProjectId? ProjectId, out FileSystemPath Location, out string UnitName, out string MainMethodName, out bool Open)
            {
                ProjectId = this.ProjectId;
                Location = this.Location;
                UnitName = this.UnitName;
                MainMethodName = this.MainMethodName;
                Open = this.Open;
            }
        }

        /// <summary>
        /// Holds a DocumentId, a file path and two doubles, X and Y (tag 14). X and Y are separate
        /// doubles, unlike the Point used by DeserializePastedGraphDataAsync.
        /// </summary>
        public sealed record LoadH5FileAsUnitAsync : Command
        {
            public LoadH5FileAsUnitAsync(DocumentId DocumentId, FileSystemPath H5FilePath, double X, double Y) : base(_LoadH5FileAsUnitAsyncTag)
            {
                this.DocumentId = DocumentId;
                this.H5FilePath = H5FilePath;
                this.X = X;
                this.Y = Y;
            }

            public DocumentId DocumentId { get; init; }

            public FileSystemPath H5FilePath { get; init; }

            public double X { get; init; }

            public double Y { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("LoadH5FileAsUnitAsync");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("DocumentId = ");
                builder.Append(DocumentId.ToString());
                builder.Append(", H5FilePath = ");
                builder.Append(H5FilePath.ToString());
                builder.Append(", X = ");
                // double.ToString uses the current culture, so 2.5 may print as "2,5" on some
                // systems, which reads ambiguously beside the ", " separators in this output.
                builder.Append(X.ToString());
                builder.Append(", Y = ");
                builder.Append(Y.ToString());
                return true;
            }

            /// <summary>
            /// X comes out before Y, matching the constructor. Both are doubles, so swapping them
            /// in a pattern still compiles.
            /// </summary>
            public void Deconstruct(out DocumentId DocumentId, out FileSystemPath H5FilePath, out double X, out double Y)
            {
                DocumentId = this.DocumentId;
                H5FilePath = this.H5FilePath;
                X = this.X;
                Y = this.Y;
            }
        }

        /// <summary>
        /// Holds only a project file path and a BackgroundTaskId (tag 15), with no ProjectId.
        /// </summary>
        public sealed record LoadProjectAsync : Command
        {
            public LoadProjectAsync(FileSystemPath ProjectFilePath, BackgroundTaskId TaskId) : base(_LoadProjectAsyncTag)
            {
                this.ProjectFilePath = ProjectFilePath;
                this.TaskId = TaskId;
            }

            public FileSystemPath ProjectFilePath { get; init; }

            public BackgroundTaskId TaskId { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("LoadProjectAsync");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("ProjectFilePath = ");
                builder.Append(ProjectFilePath.ToString());
                builder.Append(", TaskId = ");
                builder.Append(TaskId.ToString());
                return true;
            }

            /// <summary>
            /// Outputs: ProjectFilePath, then TaskId.
            /// </summary>
            public void Deconstruct(out FileSystemPath ProjectFilePath, out BackgroundTaskId TaskId)
            {
                ProjectFilePath = this.ProjectFilePath;
                TaskId = this.TaskId;
            }
        }

        /// <summary>
        /// Takes a required ProjectId with a project file path (tag 16). Unlike LoadProjectAsync,
        /// it has an id and no task id.
        /// </summary>
        public sealed record LoadProjectDefinitionAsync : Command
        {
            public LoadProjectDefinitionAsync(ProjectId ProjectId, FileSystemPath ProjectFilePath) : base(_LoadProjectDefinitionAsyncTag)
            {
                this.ProjectId = ProjectId;
                this.ProjectFilePath = ProjectFilePath;
            }

            public ProjectId ProjectId { get; init; }

            public FileSystemPath ProjectFilePath { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("LoadProjectDefinitionAsync");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("ProjectId = ");
                builder.Append(ProjectId.ToString());
                builder.Append(", ProjectFilePath = ");
                builder.Append(ProjectFilePath.ToString());
                return true;
            }

            /// <summary>
            /// The out signature (ProjectId, FileSystemPath) is the same as LoadProjectUnitAsync's,
            /// so only the type name in the pattern tells them apart.
            /// </summary>
            public void Deconstruct(out ProjectId ProjectId, out FileSystemPath ProjectFilePath)
            {
                ProjectId = this.ProjectId;
                ProjectFilePath = this.ProjectFilePath;
            }
        }

        /// <summary>
        /// Holds a ProjectId and a unit file path (tag 17). The same shape as
        /// LoadProjectDefinitionAsync, but the path property is named UnitFilePath.
        /// </summary>
        public sealed record LoadProjectUnitAsync : Command
        {
            public LoadProjectUnitAsync(ProjectId ProjectId, FileSystemPath UnitFilePath) : base(_LoadProjectUnitAsyncTag)
            {
                this.ProjectId = ProjectId;
                this.UnitFilePath = UnitFilePath;
            }

            public ProjectId ProjectId { get; init; }

            public FileSystemPath UnitFilePath { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("LoadProjectUnitAsync");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("ProjectId = ");
                builder.Append(ProjectId.ToString());
                builder.Append(", UnitFilePath = ");
                builder.Append(UnitFilePath.ToString());
                return true;
            }

            /// <summary>
            /// Outputs: ProjectId, then UnitFilePath.
            /// </summary>
            public void Deconstruct(out ProjectId ProjectId, out FileSystemPath UnitFilePath)
            {
                ProjectId = this.ProjectId;
                UnitFilePath = this.UnitFilePath;
            }
        }

        /// <summary>
        /// Holds an optional ProjectId, a Unit.Compound, a file path and a bool named Open (tag
        /// 18). The unit is the nested Compound type, narrower than the Unit carried by
        /// GenerateCodeAsync.
        /// </summary>
        public sealed record SaveNewUnitAsync : Command
        {
            public SaveNewUnitAsync(ProjectId? ProjectId, Unit.Compound Unit, FileSystemPath FilePath, bool Open) : base(_SaveNewUnitAsyncTag)
            {
                this.ProjectId = ProjectId;
                this.Unit = Unit;
                this.FilePath = FilePath;
                this.Open = Open;
            }

            public ProjectId? ProjectId { get; init; }

            /// <summary>
            /// The property is named Unit while its type is Unit.Compound. Inside this record, the
            /// type name resolves through the Unit type, not through the property.
            /// </summary>
            public Unit.Compound Unit { get; init; }

            public FileSystemPath FilePath { get; init; }

            public bool Open { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("SaveNewUnitAsync");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("ProjectId = ");
                builder.Append(ProjectId.ToString());
                builder.Append(", Unit = ");
                // The unit is appended as an object, so its own ToString text appears after "Unit
                // = ".
                builder.Append(Unit);
                builder.Append(", FilePath = ");
                builder.Append(FilePath.ToString());
                builder.Append(", Open = ");
                builder.Append(Open.ToString());
                return true;
            }

            /// <summary>
            /// Four outputs in constructor order: ProjectId, Unit, FilePath, Open.
            /// </summary>
            public void Deconstruct(out ProjectId? ProjectId, out Unit.Compound Unit, out FileSystemPath FilePath, out bool Open)
            {
                ProjectId = this.ProjectId;
                Unit = this.Unit;
                FilePath = this.FilePath;
                Open = this.Open;
            }
        }

        /// <summary>
        /// Holds a project file path and a ProjectDefinition (tag 19). Note the order: path first,
        /// then definition.
        /// </summary>
        public sealed record SaveProjectDefinitionAsync : Command
        {
            public SaveProjectDefinitionAsync(FileSystemPath ProjectFilePath, ProjectDefinition ProjectDefinition) : base(_SaveProjectDefinitionAsyncTag)
            {
                this.ProjectFilePath = ProjectFilePath;
                this.ProjectDefinition = ProjectDefinition;
            }

            public FileSystemPath ProjectFilePath { get; init; }

            public ProjectDefinition ProjectDefinition { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("SaveProjectDefinitionAsync");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("ProjectFilePath = ");
                builder.Append(ProjectFilePath.ToString());
                builder.Append(", ProjectDefinition = ");
                // The definition is appended as an object, so its own ToString text is printed.
                builder.Append(ProjectDefinition);
                return true;
            }

            /// <summary>
            /// Outputs: ProjectFilePath, then ProjectDefinition.
            /// </summary>
            public void Deconstruct(out FileSystemPath ProjectFilePath, out ProjectDefinition ProjectDefinition)
            {
                ProjectFilePath = this.ProjectFilePath;
                ProjectDefinition = this.ProjectDefinition;
            }
        }

        /// <summary>
        /// Holds a DocumentId, a Unit.Compound and a file path (tag 20). Compared with
        /// SaveNewUnitAsync, it has a document id in place of the optional ProjectId and has no
        /// Open flag.
        /// </summary>
        public sealed record SaveUnitDocumentAsync : Command
        {
            public SaveUnitDocumentAsync(DocumentId DocumentId, Unit.Compound Unit, FileSystemPath FilePath) : base(_SaveUnitDocumentAsyncTag)
            {
                this.DocumentId = DocumentId;
                this.Unit = Unit;
                this.FilePath = FilePath;
            }

            public DocumentId DocumentId { get; init; }

            public Unit.Compound Unit { get; init; }

            public FileSystemPath FilePath { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("SaveUnitDocumentAsync");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("DocumentId = ");
                builder.Append(DocumentId.ToString());
                builder.Append(", Unit = ");
                builder.Append(Unit);
                builder.Append(", FilePath = ");
                builder.Append(FilePath.ToString());
                return true;
            }

            /// <summary>
            /// Outputs: DocumentId, Unit, FilePath.
            /// </summary>
            public void Deconstruct(out DocumentId DocumentId, out Unit.Compound Unit, out FileSystemPath FilePath)
            {
                DocumentId = this.DocumentId;
                Unit = this.Unit;
                FilePath = this.FilePath;
            }
        }

        /// <summary>
        /// Holds an immutable list of CodeFile items, four strings (Host, User, Location,
        /// CommandLine) and a BackgroundTaskId (tag 21). The four strings sit next to each other
        /// with the same type, so nothing but their position or argument names keeps them in order.
        /// </summary>
        public sealed record DeployAndRunRemoteServerAsync : Command
        {
            /// <summary>
            /// Location here is a string, while the Location of CreateNativeUnitAsync is a
            /// FileSystemPath.
            /// </summary>
            public DeployAndRunRemoteServerAsync(IImmutableList<CodeFile> CodeFiles, string Host, string User, string Location, string CommandLine, BackgroundTaskId TaskId) : base(_DeployAndRunRemoteServerAsyncTag)
            {
                this.CodeFiles = CodeFiles;
                this.Host = Host;
                this.User = User;
                this.Location = Location;
                this.CommandLine = CommandLine;
                this.TaskId = TaskId;
            }

            public IImmutableList<CodeFile> CodeFiles { get; init; }

            public string Host { get; init; }

            public string User { get; init; }

            public string Location { get; init; }

            public string CommandLine { get; init; }

            public BackgroundTaskId TaskId { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("DeployAndRunRemoteServerAsync");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("CodeFiles = ");
                builder.Append(CodeFiles);
                builder.Append(", Host = ");
                // Each string is appended as is, so the host, user, location and command line all
                // appear in full in ToString output.
                builder.Append(Host);
                builder.Append(", User = ");
                builder.Append(User);
                builder.Append(", Location = ");
                builder.Append(Location);
                builder.Append(", CommandLine = ");
                builder.Append(CommandLine);
                builder.Append(", TaskId = ");
                builder.Append(TaskId.ToString());
                return true;
            }

            /// <summary>
            /// Six outputs in constructor order. Matching on the strings by position relies on the
            /// order Host, User, Location, CommandLine.
            /// </summary>
            public void Deconstruct(out IImmutableList<CodeFile> CodeFiles, out string Host, out string User, out string Location, out string CommandLine, out BackgroundTaskId TaskId)
            {
                CodeFiles = this.CodeFiles;
                Host = this.Host;
                User = this.User;
                Location = this.Location;
                CommandLine = this.CommandLine;
                TaskId = this.TaskId;
            }
        }

        /// <summary>
        /// Holds an immutable list of CodeFile items, a FileSystemPath named ZipFilePath and a
        /// BackgroundTaskId (tag 22). The list type matches DeployAndRunRemoteServerAsync's, so the
        /// same list instance can be passed to both.
        /// </summary>
        public sealed record SaveRemoteServerAsync : Command
        {
            public SaveRemoteServerAsync(IImmutableList<CodeFile> CodeFiles, FileSystemPath ZipFilePath, BackgroundTaskId TaskId) : base(_SaveRemoteServerAsyncTag)
            {
                this.CodeFiles = CodeFiles;
                this.ZipFilePath = ZipFilePath;
                this.TaskId = TaskId;
            }

            public IImmutableList<CodeFile> CodeFiles { get; init; }

            public FileSystemPath ZipFilePath { get; init; }

            public BackgroundTaskId TaskId { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("SaveRemoteServerAsync");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("CodeFiles = ");
                builder.Append(CodeFiles);
                builder.Append(", ZipFilePath = ");
                builder.Append(ZipFilePath.ToString());
                builder.Append(", TaskId = ");
                builder.Append(TaskId.ToString());
                return true;
            }

            /// <summary>
            /// Outputs: CodeFiles, ZipFilePath, TaskId.
            /// </summary>
            public void Deconstruct(out IImmutableList<CodeFile> CodeFiles, out FileSystemPath ZipFilePath, out BackgroundTaskId TaskId)
            {
                CodeFiles = this.CodeFiles;
                ZipFilePath = this.ZipFilePath;
                TaskId = this.TaskId;
            }
        }

        /// <summary>
        /// Holds a list of library names, a list of custom library paths and a BackgroundTaskId
        /// (tag 23). Its members are identical to LoadUnitLibrariesAsync's, so only the type and
        /// tag separate the two.
        /// </summary>
        public sealed record LoadBuiltInUnitLibrariesAsync : Command
        {
            public LoadBuiltInUnitLibrariesAsync(IImmutableList<string> BuiltInLibraryNames, IImmutableList<FileSystemPath> CustomLibraryPaths, BackgroundTaskId TaskId) : base(_LoadBuiltInUnitLibrariesAsyncTag)
            {
                this.BuiltInLibraryNames = BuiltInLibraryNames;
                this.CustomLibraryPaths = CustomLibraryPaths;
                this.TaskId = TaskId;
            }

            public IImmutableList<string> BuiltInLibraryNames { get; init; }

            public IImmutableList<FileSystemPath> CustomLibraryPaths { get; init; }

            public BackgroundTaskId TaskId { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("LoadBuiltInUnitLibrariesAsync");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("BuiltInLibraryNames = ");
                // Both lists are appended as objects, so the output shows their ToString text, not
                // each name or path.
                builder.Append(BuiltInLibraryNames);
                builder.Append(", CustomLibraryPaths = ");
                builder.Append(CustomLibraryPaths);
                builder.Append(", TaskId = ");
                builder.Append(TaskId.ToString());
                return true;
            }

            public void Deconstruct(out IImmutableList<string> BuiltInLibraryNames, out IImmutableList<FileSystemPath> CustomLibraryPaths, out BackgroundTaskId TaskId)
            {
                BuiltInLibraryNames = this.BuiltInLibraryNames;
                CustomLibraryPaths = this.CustomLibraryPaths;
                TaskId = this.TaskId;
            }
        }

        /// <summary>
        /// Same three members as LoadBuiltInUnitLibrariesAsync, in the same order, but with tag 24.
        /// Record equality keeps the two apart even when their contents match.
        /// </summary>
        public sealed record LoadUnitLibrariesAsync : Command
        {
            public LoadUnitLibrariesAsync(IImmutableList<string> BuiltInLibraryNames, IImmutableList<FileSystemPath> CustomLibraryPaths, BackgroundTaskId TaskId) : base(_LoadUnitLibrariesAsyncTag)
            {
                this.BuiltInLibraryNames = BuiltInLibraryNames;
                this.CustomLibraryPaths = CustomLibraryPaths;
                this.TaskId = TaskId;
            }

            public IImmutableList<string> BuiltInLibraryNames { get; init; }

            public IImmutableList<FileSystemPath> CustomLibraryPaths { get; init; }

            public BackgroundTaskId TaskId { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("LoadUnitLibrariesAsync");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("BuiltInLibraryNames = ");
                builder.Append(BuiltInLibraryNames);
                builder.Append(", CustomLibraryPaths = ");
                builder.Append(CustomLibraryPaths);
                builder.Append(", TaskId = ");
                builder.Append(TaskId.ToString());
                return true;
            }

            /// <summary>
            /// Same out signature as the built-in variant, so a positional pattern must name the
            /// type to pick this one.
            /// </summary>
            public void Deconstruct(out IImmutableList<string> BuiltInLibraryNames, out IImmutableList<FileSystemPath> CustomLibraryPaths, out BackgroundTaskId TaskId)
            {
                BuiltInLibraryNames = this.BuiltInLibraryNames;
                CustomLibraryPaths = this.CustomLibraryPaths;
                TaskId = this.TaskId;
            }
        }

        /// <summary>
        /// Holds LinkResults, a LinkedNodePath, a Node.Unit and a UiCommand (tag 25), without a
        /// task id. The node is the nested Node.Unit type, not the Unit used by the generate and
        /// save commands.
        /// </summary>
        public sealed record ExecuteUiCommandAsync : Command
        {
            public ExecuteUiCommandAsync(LinkResults LinkResults, LinkedNodePath LinkedNodePath, Node.Unit UnitNode, UiCommand UiCommand) : base(_ExecuteUiCommandAsyncTag)
            {
                this.LinkResults = LinkResults;
                this.LinkedNodePath = LinkedNodePath;
                this.UnitNode = UnitNode;
                this.UiCommand = UiCommand;
            }

            public LinkResults LinkResults { get; init; }

            public LinkedNodePath LinkedNodePath { get; init; }

            public Node.Unit UnitNode { get; init; }

            public UiCommand UiCommand { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("ExecuteUiCommandAsync");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("LinkResults = ");
                builder.Append(LinkResults);
                builder.Append(", LinkedNodePath = ");
                // LinkedNodePath is printed through its own ToString, and the other three members
                // are appended as objects.
                builder.Append(LinkedNodePath.ToString());
                builder.Append(", UnitNode = ");
                builder.Append(UnitNode);
                builder.Append(", UiCommand = ");
                builder.Append(UiCommand);
                return true;
            }

            /// <summary>
            /// Outputs in constructor order: LinkResults, LinkedNodePath, UnitNode, UiCommand.
            /// </summary>
            public void Deconstruct(out LinkResults LinkResults, out LinkedNodePath LinkedNodePath, out Node.Unit UnitNode, out UiCommand UiCommand)
            {
                LinkResults = this.LinkResults;
                LinkedNodePath = this.LinkedNodePath;
                UnitNode = this.UnitNode;
                UiCommand = this.UiCommand;
            }
        }

        /// <summary>
        /// Holds a Project, a Hardware and LinkResults (tag 26), again with no task id.
        /// </summary>
        public sealed record UpdateUnitUiAsync : Command
        {
            public UpdateUnitUiAsync(Project Project, Model.HardwareDevices.Hardware Hardware, LinkResults LinkResults) : base(_UpdateUnitUiAsyncTag)
            {
                this.Project = Project;
                this.Hardware = Hardware;
                this.LinkResults = LinkResults;
            }

            public Project Project { get; init; }

            public Model.HardwareDevices.Hardware Hardware { get; init; }

            public LinkResults LinkResults { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("UpdateUnitUiAsync");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("Project = ");
                builder.Append(Project);
                builder.Append(", Hardware = ");
                builder.Append(Hardware);
                builder.Append(", LinkResults = ");
                builder.Append(LinkResults);
                return true;
            }

            /// <summary>
            /// Outputs: Project, Hardware, LinkResults.
            /// </summary>
            public void Deconstruct(out Project Project, out Model.HardwareDevices.Hardware Hardware, out LinkResults LinkResults)
            {
                Project = this.Project;
                Hardware = this.Hardware;
                LinkResults = this.LinkResults;
            }
        }

        /// <summary>
        /// Holds only a BackgroundTaskId (tag 27). That is the same id type carried by the compile,
        /// run, generate, save, load, deploy and link-new-project commands, so their payloads can
        /// be paired with this one by id.
        /// </summary>
        public sealed record CancelBackgroundTask : Command
        {
            public CancelBackgroundTask(BackgroundTaskId TaskId) : base(_CancelBackgroundTaskTag)
            {
                this.TaskId = TaskId;
            }

            public BackgroundTaskId TaskId { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("CancelBackgroundTask");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("TaskId = ");
                builder.Append(TaskId.ToString());
                return true;
            }

            /// <summary>
            /// Single out value, so the pattern needs the type name, as in CancelBackgroundTask(var
            /// id).
            /// </summary>
            public void Deconstruct(out BackgroundTaskId TaskId)
            {
                TaskId = this.TaskId;
            }
        }

        /// <summary>
        /// Holds a Project, a Hardware and a BackgroundTaskId (tag 28). It has the same first two
        /// members as LinkProjectAsync, plus the task id.
        /// </summary>
        public sealed record LinkNewProjectAsync : Command
        {
            public LinkNewProjectAsync(Project Project, Model.HardwareDevices.Hardware Hardware, BackgroundTaskId TaskId) : base(_LinkNewProjectAsyncTag)
            {
                this.Project = Project;
                this.Hardware = Hardware;
                this.TaskId = TaskId;
            }

            public Project Project { get; init; }

            public Model.HardwareDevices.Hardware Hardware { get; init; }

            public BackgroundTaskId TaskId { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("LinkNewProjectAsync");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("Project = ");
                builder.Append(Project);
                builder.Append(", Hardware = ");
                builder.Append(Hardware);
                builder.Append(", TaskId = ");
                builder.Append(TaskId.ToString());
                return true;
            }

            /// <summary>
            /// Outputs: Project, Hardware, TaskId.
            /// </summary>
            public void Deconstruct(out Project Project, out Model.HardwareDevices.Hardware Hardware, out BackgroundTaskId TaskId)
            {
                Project = this.Project;
                Hardware = this.Hardware;
                TaskId = this.TaskId;
            }
        }

        /// <summary>
        /// Holds only a Project and a Hardware (tag 29), the highest tag in use. Unlike
        /// LinkNewProjectAsync, it has no task id, so CancelBackgroundTask has no id to pair with
        /// it.
        /// </summary>
        public sealed record LinkProjectAsync : Command
        {
            public LinkProjectAsync(Project Project, Model.HardwareDevices.Hardware Hardware) : base(_LinkProjectAsyncTag)
            {
                this.Project = Project;
                this.Hardware = Hardware;
            }

            public Project Project { get; init; }

            public Model.HardwareDevices.Hardware Hardware { get; init; }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("LinkProjectAsync");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("Project = ");
                builder.Append(Project);
                builder.Append(", Hardware = ");
                // Hardware is appended as an object, so its own ToString text closes the member
                // list before the final " }".
                builder.Append(Hardware);
                return true;
            }

            /// <summary>
            /// Outputs: Project, then Hardware, matching the constructor.
            /// </summary>
            public void Deconstruct(out Project Project, out Model.HardwareDevices.Hardware Hardware)
            {
                Project = this.Project;
                Hardware = this.Hardware;
            }
        }
    }
}

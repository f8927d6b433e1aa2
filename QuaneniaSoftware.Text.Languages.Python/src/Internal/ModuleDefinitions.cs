/*
 * Supplies built-in module and function definitions for Python analysis. ResolveModule is the
 * entry point. It first checks a static cache by module name. On a miss, ReadModuleCode cuts that
 * module's source out of one embedded resource between a begin marker and an end marker, and
 * LoadModuleFromCode parses it with PythonParser and passes the resulting CompilationUnit to the
 * caller's resolver. Only a non-null result is cached. BuiltinFunctionRegistry builds a fixed
 * collection of function signatures whose return types come from the BuiltinTypes instance that
 * PythonBuiltins creates lazily in a static field and shares with every caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Text.Languages.Python;
using QuaneniaSoftware.Text.Languages.Python.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Resolution;

namespace QuaneniaSoftware.Internal {
  /// <summary>
  /// A module reference identified only by its name. IsBuiltin is true for every instance and there
  /// is no package path. Path and ToString are built by joining ResourceCipher strings around Name.
  /// </summary>
  internal class BuiltinModuleReference : IModuleReference, IReflectionDefinition {
    /// <summary>
    /// Backing field for Name. It is written only through the private setter, and that setter is
    /// used only by the constructor, so a reference's name cannot change after construction.
    /// </summary>
    private string name;
    /// <summary>
    /// Static slot read by IsModuleInstanceUnset and GetModuleInstance. It is a separate field from
    /// the builtinModuleReference that PythonBuiltins.GetBuiltinModuleReference caches, so the two
    /// can refer to different objects.
    /// </summary>
    internal static BuiltinModuleReference sharedInstance;
    /// <summary>
    /// The name is not checked. A null name does not throw here. StringBuilder.Append(null) appends
    /// nothing and string concatenation treats null as empty, so ToString and Path simply leave the
    /// name out.
    /// </summary>
    public BuiltinModuleReference(string name) => Name = name;
    /// <summary>
    /// Constant for every instance, whatever the name, so any consumer that branches on IsBuiltin
    /// treats all of these references the same way.
    /// </summary>
    public bool IsBuiltin => true;
    /// <summary>
    /// Read-only to outside code because the setter is private. The text it returns is used as the
    /// cache key in PythonBuiltins.ResolveModule and as the marker part in ReadModuleCode.
    /// </summary>
    public string Name {
      get => name;
      private set => name = value;
    }
    /// <summary>
    /// Builtin references have no package location. Callers reading this property get null and must
    /// handle it.
    /// </summary>
    public string PackagePath => null;
    /// <summary>
    /// Path always starts with the ReadString(11638) text. When Name equals the ReadString(11662)
    /// text, the conditional yields null and concatenating null adds nothing, so Path is that
    /// prefix alone. For any other name the result is prefix + ReadString(840) text + Name. The
    /// reference made by GetBuiltinModuleReference uses exactly the ReadString(11662) name, so its
    /// Path is the bare prefix.
    /// </summary>
    public string Path => ResourceCipher.ReadString(11638) + (Name == ResourceCipher.ReadString(11662) ? null : ResourceCipher.ReadString(840) + Name);
    /// <summary>
    /// Display text only. It wraps Name between two ResourceCipher strings and plays no part in
    /// Path, in the cache lookup, or in the resource markers.
    /// </summary>
    public override string ToString()
                                 {
                                    // A StringBuilder collects the three parts in order: prefix,
                                    // then Name, then suffix.
                                    StringBuilder builder = new StringBuilder();
                                    builder.Append(ResourceCipher.ReadString(11682));
                                    builder.Append(Name);
                                    builder.Append(ResourceCipher.ReadString(234));
                                    return builder.ToString();
                                 }
    /// <summary>
    /// Reports whether the static sharedInstance slot is still null. It does not create an
    /// instance.
    /// </summary>
    internal static bool IsModuleInstanceUnset()=> sharedInstance == null;
    /// <summary>
    /// Returns the slot as it stands, which may be null. Call IsModuleInstanceUnset first if the
    /// caller needs to tell the two cases apart.
    /// </summary>
    internal static BuiltinModuleReference GetModuleInstance()=> sharedInstance;
  }
  /// <summary>
  /// Declared abstract and holding only static members, so every cache below is shared by all
  /// callers rather than owned by an object. Each Get method creates its object on first use and
  /// returns the same object afterwards.
  /// </summary>
  internal abstract class PythonBuiltins {
    /// <summary>
    /// Lazily created by GetTypeCache and then reused.
    /// </summary>
    private static BuiltinConstants constants;
    /// <summary>
    /// Lazily created by GetFunctionRegistry. Creating it runs the whole function table in the
    /// BuiltinFunctionRegistry constructor.
    /// </summary>
    private static BuiltinFunctionRegistry functionRegistry;
    /// <summary>
    /// Lazily created by GetBuiltinModuleReference. Its name is the ReadString(11662) text.
    /// </summary>
    private static IModuleReference builtinModuleReference;
    /// <summary>
    /// Lazily created by GetBuiltinTypes. It is shared by every return type that
    /// BuiltinFunctionRegistry's table looks up through that getter.
    /// </summary>
    private static BuiltinTypes builtinTypes;
    /// <summary>
    /// Name-keyed cache of resolved module definitions, created on the first ResolveModule call.
    /// Because it is static, a module resolved through one IResolver is returned to later callers
    /// even if they pass a different resolver.
    /// </summary>
    private static ModuleCollection modules;
    /// <summary>
    /// Read only by the two helpers at the end of the class.
    /// </summary>
    private static PythonBuiltins entryInstance;
    /// <summary>
    /// Turns module source text into a resolved definition. It parses the text, then hands the
    /// compilation unit to the caller's resolver. It returns null when the text is missing or
    /// empty, when the parser's result is not IPythonParseData, or when its Ast is not a
    /// CompilationUnit.
    /// </summary>
    private static IModuleDefinition LoadModuleFromCode(IResolver resolver,
                                    IModuleReference moduleReference,
                                    string code) {
                                    // Covers both a missing resource section (null from
                                    // ReadModuleCode) and an empty one (for example, an end marker
                                    // directly after the begin marker). Neither case is parsed.
                                    if (string.IsNullOrEmpty(code))
                                       return null;
                                    // The request is named with the ReadString(11742) text
                                    // followed by the module name. The code is read through a
                                    // StringTextBufferReader over the in-memory text, and a new
                                    // PythonParser is created for every load.
                                    var parseRequest = new Text.Parsing.Implementation.ParseRequest(
                                     ResourceCipher.ReadString(11742) + moduleReference.Name, new StringTextBufferReader(code),
                                     new PythonParser(), null);
                                    // The parser is taken back from the request it was built into.
                                    // The as-cast turns an unexpected result type into null
                                    // instead of throwing.
                                    var parseData = parseRequest.Parser.Parse(parseRequest) as
                                     IPythonParseData;
                                    // The null-conditional operator covers a null parse result.
                                    // The second as-cast covers an Ast of any other node type.
                                    var compilationUnit =
                                     (parseData?.Ast as
                                      Text.Languages.Python.Ast.Implementation.CompilationUnit);
                                    // Without a compilation unit there is nothing to resolve, so
                                    // the method returns null and the caller leaves the cache
                                    // unchanged.
                                    if (compilationUnit == null)
                                       return null;
                                    // Resolution is keyed on the reference's Path rather than its
                                    // Name. For the reference from GetBuiltinModuleReference, that
                                    // Path is the bare prefix described on
                                    // BuiltinModuleReference.Path.
                                    return resolver.LoadAndResolveModule(moduleReference.Path,
                                     compilationUnit, false);
                                 }
    /// <summary>
    /// Returns the source text for one module. That text is a section of a single embedded
    /// resource, bounded by markers that include the module name. It returns null when the resource
    /// is missing, empty or unreadable, or when either marker is absent.
    /// </summary>
    private static string ReadModuleCode(string name) {
                                    // The resource name is joined from two ResourceCipher strings
                                    // and does not depend on the module name. Every module is
                                    // therefore read from the same resource.
                                    var moduleName = ResourceCipher.ReadString(11764);
                                    moduleName += ResourceCipher.ReadString(11856);
                                    // The catches below turn argument, I/O and access failures
                                    // into a null result. Any other exception type still
                                    // propagates to ResolveModule's caller.
                                    try {
                                       // GetManifestResourceStream returns null when no resource
                                       // of that name exists. A using statement accepts a null
                                       // value, and the StreamReader constructor then throws
                                       // ArgumentNullException. That exception derives from
                                       // ArgumentException, so it is caught and a missing resource
                                       // yields null.
                                       using (var stream = typeof(PythonBuiltins).Assembly.GetManifestResourceStream(
                                               moduleName)) {
                                          // The whole resource is read on every call. A module
                                          // that is not yet cached, or whose earlier load failed,
                                          // causes the full text to be read and searched again.
                                          var text = new StreamReader(stream).ReadToEnd();
                                          // An empty resource cannot contain any markers, so the
                                          // method returns early.
                                          if (string.IsNullOrEmpty(text))
                                             return null;

                                          // The begin and end markers share the same prefix and
                                          // the module name and differ only in their last
                                          // ResourceCipher string. A name that appears as a
                                          // substring of another name can only match where the
                                          // full marker text matches.
                                          string beginText = ResourceCipher.ReadString(11910) + name + ResourceCipher.ReadString(11918);
                                          string endText = ResourceCipher.ReadString(11910) + name + ResourceCipher.ReadString(11934);
                                          // Ordinal comparison matches markers character for
                                          // character, with no culture or case rules. The module
                                          // name must match its marker's exact casing.
                                          var beginTextIndex = text.IndexOf(beginText, StringComparison.Ordinal);
                                          // No section for this module name. The caller then gets
                                          // null and caches nothing.
                                          if (beginTextIndex == -1)
                                             return null;

                                          // Moves the start past the begin marker so the marker
                                          // itself is not part of the returned code.
                                          beginTextIndex += beginText.Length;
                                          // The search for the end marker starts after the begin
                                          // marker. An end marker that appears earlier in the text
                                          // is ignored.
                                          var endTextIndex = text.IndexOf(endText, beginTextIndex,
                                                 StringComparison.Ordinal);
                                          // A begin marker without a later end marker is treated
                                          // as no section at all, not as running to the end of the
                                          // text.
                                          if (endTextIndex == -1)
                                             return null;

                                          // Example: a 10-character begin marker found at index
                                          // 100 moves the start to 110. If the end marker is then
                                          // found at 250, Substring(110, 140) returns the
                                          // characters from 110 through 249, excluding both
                                          // markers.
                                          text = text.Substring(beginTextIndex,
                                                  endTextIndex - beginTextIndex);
                                          return text;
                                       }
                                    }
                                    catch (ArgumentException) {
                                    }
                                    catch (IOException) {
                                    }
                                    catch (UnauthorizedAccessException) {
                                    }
                                    // Reached only after one of the three caught exceptions.
                                    return null;
                                 }
    /// <summary>
    /// Creates one BuiltinConstants on first call and returns that same object to every later
    /// caller.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public static BuiltinConstants GetTypeCache() {
                                    // Lazy check. No object is built until something asks for it.
                                    if (constants == null)
                                       constants = new BuiltinConstants();
                                    return constants;
                                 }
    /// <summary>
    /// Creates the registry on first call. Its constructor fetches return types through
    /// GetBuiltinTypes, so the first call here also creates BuiltinTypes if nothing has done so
    /// yet.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public static BuiltinFunctionRegistry GetFunctionRegistry() {
                                    // The registry builds its whole function table in its
                                    // constructor, so this first call carries that construction
                                    // cost.
                                    if (functionRegistry == null)
                                       functionRegistry = new BuiltinFunctionRegistry();
                                    return functionRegistry;
                                 }
    /// <summary>
    /// Returns the definition for a module reference. It uses the shared cache when the name is
    /// already there; otherwise it reads, parses and resolves the embedded source. It returns null
    /// when the module's source cannot be found or parsed, or when the resolver returns null.
    /// </summary>
    public static IModuleDefinition ResolveModule(IResolver
                                    resolver, IModuleReference moduleReference) {
                                    // Both arguments are required. The parameter names reported in
                                    // the exceptions come from ResourceCipher.
                                    if (resolver == null)
                                       throw new ArgumentNullException(ResourceCipher.ReadString(56));
                                    // The reference is dereferenced for Name and Path below, so
                                    // null is rejected here.
                                    if (moduleReference == null)
                                       throw new ArgumentNullException(ResourceCipher.ReadString(996));
                                    // First call creates the cache. Every later call shares it,
                                    // whatever resolver it passes.
                                    if (modules == null)
                                       modules = new ModuleCollection();
                                    var moduleDefinitionCollection = modules;
                                    // The lookup uses the reference's Name only, so two references
                                    // with the same name but different paths get the same cached
                                    // definition. The type pattern also treats a null entry as a
                                    // miss.
                                    if (moduleDefinitionCollection[moduleReference.Name] is
                                      IModuleDefinition module) return module;
                                    // The module name selects the marker pair, not the resource.
                                    // See ReadModuleCode.
                                    var code = ReadModuleCode(moduleReference.Name);
                                    // A null code string falls through LoadModuleFromCode's empty
                                    // check and produces null without parsing.
                                    module = LoadModuleFromCode(resolver, moduleReference, code);
                                    // Failed loads are not cached. A later call for the same name
                                    // reads and parses again rather than remembering the failure.
                                    if (module ==
                                     null) return module;
                                    // Only a successful result reaches the cache, which keeps it
                                    // free of null entries.
                                    moduleDefinitionCollection.Add(module);
                                    return module;
                                 }
    /// <summary>
    /// Builds a new 18-element array of ResourceCipher strings on every call. Callers can overwrite
    /// elements without affecting other callers. Because the list is an array, Add or Remove
    /// through IList throws NotSupportedException.
    /// </summary>
    public static IList<string> GetSpecialNames(){return new[]{ResourceCipher.ReadString(11946), ResourceCipher.ReadString(11960), ResourceCipher.ReadString(11976), ResourceCipher.ReadString(11994), ResourceCipher.ReadString(12014), ResourceCipher.ReadString(12028), ResourceCipher.ReadString(12042), ResourceCipher.ReadString(12070), ResourceCipher.ReadString(12078), ResourceCipher.ReadString(12100), ResourceCipher.ReadString(12118), ResourceCipher.ReadString(12130), ResourceCipher.ReadString(12142), ResourceCipher.ReadString(12158), ResourceCipher.ReadString(12174), ResourceCipher.ReadString(12184), ResourceCipher.ReadString(12196), ResourceCipher.ReadString(12212)};}
    /// <summary>
    /// Creates the shared builtin reference on first call. Its name is the same string that
    /// BuiltinModuleReference.Path compares against, so this instance's Path is the prefix alone.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public static IModuleReference GetBuiltinModuleReference() {
                                    // Later calls return this first instance, so every caller
                                    // compares against and resolves with one object.
                                    if (builtinModuleReference == null)
                                       builtinModuleReference = new BuiltinModuleReference(ResourceCipher.ReadString(11662));
                                    return builtinModuleReference;
                                 }
    /// <summary>
    /// BuiltinFunctionRegistry's constructor calls this getter for every entry. All of those calls
    /// therefore receive the same BuiltinTypes instance.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public static BuiltinTypes GetBuiltinTypes() {
                                    // Whichever caller asks first, often the
                                    // BuiltinFunctionRegistry constructor, creates BuiltinTypes.
                                    // Everyone after that receives the same object.
                                    if (builtinTypes == null)
                                       builtinTypes = new BuiltinTypes();
                                    return builtinTypes;
                                 }
    /// <summary>
    /// True while the static entryInstance slot is still null. Nothing here creates it.
    /// </summary>
    internal static bool IsEntryInstanceUnset()=> entryInstance == null;
    /// <summary>
    /// Returns the slot as it stands, which may be null.
    /// </summary>
    internal static PythonBuiltins GetEntryInstance()=> entryInstance;
  }
  /// <summary>
  /// Holds the fixed table of built-in function signatures. The table is built once in the
  /// constructor and exposed read-only through GetFunctionDefinitions.
  /// </summary>
  internal class BuiltinFunctionRegistry {
    /// <summary>
    /// Set once by the constructor through SetFunctionDefinitions. No other shown code writes it.
    /// </summary>
    private IFunctionDefinitionCollection functionDefinitions;
    /// <summary>
    /// Static slot read by IsInstanceUnset and GetInstance. It is a separate field from the
    /// registry that PythonBuiltins.GetFunctionRegistry caches.
    /// </summary>
    internal static BuiltinFunctionRegistry instance;
    /// <summary>
    /// Builds every definition eagerly. Each ReflectionFunctionDefinition takes a name string and a
    /// second string from ResourceCipher, a return type (null for some entries), and an ordered
    /// parameter array. Return types come from PythonBuiltins.GetBuiltinTypes, so constructing this
    /// registry requires that getter to succeed.
    /// </summary>
    public BuiltinFunctionRegistry() {
       // Parameters use four kinds: Normal, Optional, ArgumentList and KeywordArgumentList. Their
       // order within each array is kept as written. The names at 7824, 8042 and 10368 each head
       // two entries with different parameter lists. One ArgumentList parameter has a null name.
       // Strings 4840, 4858 and 5110 serve both as entry names and as parameter names elsewhere.
       // Entries with no parameters pass Array.Empty rather than null.
       SetFunctionDefinitions(FunctionCollection.FromItems(new IFunctionDefinition[] {new ReflectionFunctionDefinition(ResourceCipher.ReadString(1490), ResourceCipher.ReadString(1500), PythonBuiltins.GetBuiltinTypes().GetObjectType(),
           new[] {new ParameterDefinition(ResourceCipher.ReadString(1580), ParameterDefinitionKind.Normal)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(1586), ResourceCipher.ReadString(1600), PythonBuiltins.GetBuiltinTypes().GetObjectType(),
         new[] {new ParameterDefinition(ResourceCipher.ReadString(1726), ParameterDefinitionKind.Normal)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(1758), ResourceCipher.ReadString(1768), PythonBuiltins.GetBuiltinTypes().GetStrType(),
         new[] {new ParameterDefinition(ResourceCipher.ReadString(1938), ParameterDefinitionKind.Normal)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(1958), ResourceCipher.ReadString(1972), PythonBuiltins.GetBuiltinTypes().GetObjectType(),
         new[] {
          new ParameterDefinition(ResourceCipher.ReadString(2222), ParameterDefinitionKind.Normal),
          new ParameterDefinition(ResourceCipher.ReadString(2254), ParameterDefinitionKind.Optional)
         }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(2272), ResourceCipher.ReadString(2282), PythonBuiltins.GetBuiltinTypes().GetStrType(),
         new[] {new ParameterDefinition(ResourceCipher.ReadString(1938), ParameterDefinitionKind.Normal)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(2468), ResourceCipher.ReadString(2482), PythonBuiltins.GetBuiltinTypes().GetBytesType(),
         new[] {new ParameterDefinition(ResourceCipher.ReadString(2722), ParameterDefinitionKind.Normal)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(2738), ResourceCipher.ReadString(2762), null, new[] {
         new ParameterDefinition(ResourceCipher.ReadString(2848), ParameterDefinitionKind.ArgumentList),
         new ParameterDefinition(ResourceCipher.ReadString(2860), ParameterDefinitionKind.KeywordArgumentList)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(2870), ResourceCipher.ReadString(2880), PythonBuiltins.GetBuiltinTypes().GetBytesType(),
         new[] {new ParameterDefinition(ResourceCipher.ReadString(1580), ParameterDefinitionKind.Normal)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(2974), ResourceCipher.ReadString(2994), PythonBuiltins.GetBuiltinTypes().GetStrType(),
         new[] {new ParameterDefinition(ResourceCipher.ReadString(2722), ParameterDefinitionKind.Normal)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(3134), ResourceCipher.ReadString(3144), PythonBuiltins.GetBuiltinTypes().GetBytesType(),
         new[] {new ParameterDefinition(ResourceCipher.ReadString(3320), ParameterDefinitionKind.Normal)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(3326), ResourceCipher.ReadString(3352), PythonBuiltins.GetBuiltinTypes().GetObjectType(),
         new[] {new ParameterDefinition(ResourceCipher.ReadString(364), ParameterDefinitionKind.Normal)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(3430), ResourceCipher.ReadString(3440), PythonBuiltins.GetBuiltinTypes().GetStringType(), new[] {
            new ParameterDefinition(ResourceCipher.ReadString(1580), ParameterDefinitionKind.Normal),
            new ParameterDefinition(ResourceCipher.ReadString(3610), ParameterDefinitionKind.Normal)
           }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(3616), ResourceCipher.ReadString(3634), PythonBuiltins.GetBuiltinTypes().GetObjectType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(3732), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(3748), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(3768), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(3780), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(3794), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(3822), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(3842), ResourceCipher.ReadString(3860), null, new[] {
         new ParameterDefinition(ResourceCipher.ReadString(2722), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(3980), ParameterDefinitionKind.Normal)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(3992), ResourceCipher.ReadString(4002), PythonBuiltins.GetBuiltinTypes().GetSequenceType(),
         new[] {new ParameterDefinition(ResourceCipher.ReadString(2722), ParameterDefinitionKind.Optional)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(4308), ResourceCipher.ReadString(4324), PythonBuiltins.GetBuiltinTypes().Tuple, new[] {
         new ParameterDefinition(ResourceCipher.ReadString(4616), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(4622), ParameterDefinitionKind.Normal)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(4628), ResourceCipher.ReadString(4650), PythonBuiltins.GetBuiltinTypes().GetObjectType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(1938), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(4722), ResourceCipher.ReadString(4734), PythonBuiltins.GetBuiltinTypes().GetObjectType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(4816), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(4840), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(4858), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(4874), ResourceCipher.ReadString(4886), null, new[] {
         new ParameterDefinition(ResourceCipher.ReadString(2722), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(4840), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(4858), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(4972), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(4990), ResourceCipher.ReadString(5010), null, new[] {
         new ParameterDefinition(ResourceCipher.ReadString(3748), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(4840), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(4858), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(5110), ResourceCipher.ReadString(5122), PythonBuiltins.GetBuiltinTypes().GetObjectType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(5110), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(3768), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(5228), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(5250), ResourceCipher.ReadString(5266), PythonBuiltins.GetBuiltinTypes().GetObjectType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(364), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(1938), ParameterDefinitionKind.Normal)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(5448), ResourceCipher.ReadString(5464), PythonBuiltins.GetBuiltinTypes().GetBytesType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(1380), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(5624), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(5650), ResourceCipher.ReadString(5668), PythonBuiltins.GetBuiltinTypes().GetObjectType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(2722), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(3980), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(2254), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(4840), ResourceCipher.ReadString(5776), PythonBuiltins.GetBuiltinTypes().GetBoolType(),
         System.Array.Empty<IParameterDefinition>()),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(5910), ResourceCipher.ReadString(5928), PythonBuiltins.GetBuiltinTypes().GetStrType(),
         new[] {
          new ParameterDefinition(ResourceCipher.ReadString(2722), ParameterDefinitionKind.Normal),
          new ParameterDefinition(ResourceCipher.ReadString(3980), ParameterDefinitionKind.Optional)
         }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(6104), ResourceCipher.ReadString(6116), PythonBuiltins.GetBuiltinTypes().GetStringType(),
         new[] {new ParameterDefinition(ResourceCipher.ReadString(2722), ParameterDefinitionKind.Normal)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(6224), ResourceCipher.ReadString(6236), null, new[] {
         new ParameterDefinition(ResourceCipher.ReadString(2722), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(6304), ResourceCipher.ReadString(6314), PythonBuiltins.GetBuiltinTypes().GetBytesType(),
         new[] {new ParameterDefinition(ResourceCipher.ReadString(1580), ParameterDefinitionKind.Normal)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(6476), ResourceCipher.ReadString(6484), PythonBuiltins.GetBuiltinTypes().GetStringType(),
         new[] {new ParameterDefinition(ResourceCipher.ReadString(2722), ParameterDefinitionKind.Normal)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(6558), ResourceCipher.ReadString(6572), PythonBuiltins.GetBuiltinTypes().GetObjectType(),
         new[] {new ParameterDefinition(ResourceCipher.ReadString(6770), ParameterDefinitionKind.Optional)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(118), ResourceCipher.ReadString(6786), PythonBuiltins.GetBuiltinTypes().GetStrType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(2722), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(7062), ParameterDefinitionKind.Normal)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(142), ResourceCipher.ReadString(7084), PythonBuiltins.GetBuiltinTypes().GetStrType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(7252), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(7062), ParameterDefinitionKind.Normal)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(7266), ResourceCipher.ReadString(7278), PythonBuiltins.GetBuiltinTypes().GetObjectType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(2722), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(7334), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(7354), ResourceCipher.ReadString(7364), PythonBuiltins.GetBuiltinTypes().GetStringType(),
         new[] {new ParameterDefinition(ResourceCipher.ReadString(7474), ParameterDefinitionKind.Normal)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(7480), ResourceCipher.ReadString(7364), PythonBuiltins.GetBuiltinTypes().GetSequenceType(),
         new[] {new ParameterDefinition(ResourceCipher.ReadString(7474), ParameterDefinitionKind.Normal)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(4858), ResourceCipher.ReadString(7492), PythonBuiltins.GetBuiltinTypes().GetBoolType(),
         System.Array.Empty<IParameterDefinition>()),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(7624), ResourceCipher.ReadString(7634), PythonBuiltins.GetBuiltinTypes().GetObjectType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(364), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(1938), ParameterDefinitionKind.ArgumentList)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(7824), ResourceCipher.ReadString(7834), PythonBuiltins.GetBuiltinTypes().GetObjectType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(1938), ParameterDefinitionKind.Normal),
         new ParameterDefinition(null, ParameterDefinitionKind.ArgumentList),
         new ParameterDefinition(ResourceCipher.ReadString(7916), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(2254), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(7824), ResourceCipher.ReadString(7926), PythonBuiltins.GetBuiltinTypes().GetObjectType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(8018), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(8030), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(2848), ParameterDefinitionKind.ArgumentList),
         new ParameterDefinition(ResourceCipher.ReadString(7916), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(8042), ResourceCipher.ReadString(8052), PythonBuiltins.GetBuiltinTypes().GetObjectType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(1938), ParameterDefinitionKind.Normal),
         new ParameterDefinition(null, ParameterDefinitionKind.ArgumentList),
         new ParameterDefinition(ResourceCipher.ReadString(7916), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(2254), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(8042), ResourceCipher.ReadString(8136), PythonBuiltins.GetBuiltinTypes().GetObjectType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(8018), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(8030), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(2848), ParameterDefinitionKind.ArgumentList),
         new ParameterDefinition(ResourceCipher.ReadString(7916), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(8230), ResourceCipher.ReadString(8242), PythonBuiltins.GetBuiltinTypes().GetObjectType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(8398), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(2254), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(8418), ResourceCipher.ReadString(8428), PythonBuiltins.GetBuiltinTypes().GetBytesType(),
         new[] {new ParameterDefinition(ResourceCipher.ReadString(1580), ParameterDefinitionKind.Normal)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(8522), ResourceCipher.ReadString(5122), PythonBuiltins.GetBuiltinTypes().GetObjectType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(5110), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(3768), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(5228), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(8534), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(8554), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(8570), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(8588), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(8606), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(8622), ResourceCipher.ReadString(8632), PythonBuiltins.GetBuiltinTypes().GetStringType(),
         new[] {new ParameterDefinition(ResourceCipher.ReadString(8782), ParameterDefinitionKind.Normal)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(8788), ResourceCipher.ReadString(8798), PythonBuiltins.GetBuiltinTypes().GetObjectType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(1580), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(3610), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(8978), ParameterDefinitionKind.Normal)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(8984), ResourceCipher.ReadString(8998), null, new[] {
         new ParameterDefinition(ResourceCipher.ReadString(9156), ParameterDefinitionKind.ArgumentList),
         new ParameterDefinition(ResourceCipher.ReadString(9174), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(9184), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(5110), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(9194), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(9208), ResourceCipher.ReadString(9228), PythonBuiltins.GetBuiltinTypes().GetObjectType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(9288), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(9300), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(9312), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(9324), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(9334), ResourceCipher.ReadString(6572), PythonBuiltins.GetBuiltinTypes().GetObjectType(),
         new[] {new ParameterDefinition(ResourceCipher.ReadString(6770), ParameterDefinitionKind.Optional)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(9356), ResourceCipher.ReadString(9372), PythonBuiltins.GetBuiltinTypes().GetObjectType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(364), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(1938), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(9660), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(9686), ResourceCipher.ReadString(9702), null,
         new[] {new ParameterDefinition(ResourceCipher.ReadString(444), ParameterDefinitionKind.Normal)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(9778), ResourceCipher.ReadString(9790), PythonBuiltins.GetBuiltinTypes().GetBytesType(),
         new[] {new ParameterDefinition(ResourceCipher.ReadString(2722), ParameterDefinitionKind.Normal)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(9928), ResourceCipher.ReadString(9948), PythonBuiltins.GetBuiltinTypes().GetObjectType(),
         new[] {new ParameterDefinition(ResourceCipher.ReadString(10004), ParameterDefinitionKind.Normal)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(10014), ResourceCipher.ReadString(10028), PythonBuiltins.GetBuiltinTypes().GetListType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(10218), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(10234), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(10252), ResourceCipher.ReadString(10270), null, new[] {
         new ParameterDefinition(ResourceCipher.ReadString(2722), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(3980), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(1380), ParameterDefinitionKind.Normal)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(10368), ResourceCipher.ReadString(10382), PythonBuiltins.GetBuiltinTypes().GetObjectType(),
         new[] {new ParameterDefinition(ResourceCipher.ReadString(10514), ParameterDefinitionKind.Normal)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(10368), ResourceCipher.ReadString(10382), PythonBuiltins.GetBuiltinTypes().GetObjectType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(10514), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(10526), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(10538), ResourceCipher.ReadString(10554), PythonBuiltins.GetBuiltinTypes().GetSequenceType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(1938), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(7916), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(10666), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(10684), ResourceCipher.ReadString(10712), PythonBuiltins.GetBuiltinTypes().GetObjectType(),
         new[] {new ParameterDefinition(ResourceCipher.ReadString(364), ParameterDefinitionKind.Normal)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(10792), ResourceCipher.ReadString(10802), PythonBuiltins.GetBuiltinTypes().GetObjectType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(1938), ParameterDefinitionKind.Normal),
         new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(10990), ResourceCipher.ReadString(11004), PythonBuiltins.GetBuiltinTypes().GetObjectType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(106), ParameterDefinitionKind.Optional),
         new ParameterDefinition(ResourceCipher.ReadString(11186), ParameterDefinitionKind.Optional)
        }),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(11218), ResourceCipher.ReadString(11230), PythonBuiltins.GetBuiltinTypes().GetObjectType(),
         new[] {new ParameterDefinition(ResourceCipher.ReadString(2722), ParameterDefinitionKind.Optional)}),
        new ReflectionFunctionDefinition(ResourceCipher.ReadString(11448), ResourceCipher.ReadString(11458), PythonBuiltins.GetBuiltinTypes().GetObjectType(), new[] {
         new ParameterDefinition(ResourceCipher.ReadString(11600), ParameterDefinitionKind.ArgumentList),
         new ParameterDefinition(ResourceCipher.ReadString(11622), ParameterDefinitionKind.Optional)
        })}));}
    /// <summary>
    /// Returns the collection built in the constructor. The field has no other writer, so repeated
    /// calls on one registry return the same object.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public IFunctionDefinitionCollection GetFunctionDefinitions() => functionDefinitions;
    /// <summary>
    /// Private, so only the constructor sets the collection. Outside code can read it but cannot
    /// replace it.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    private void SetFunctionDefinitions(IFunctionDefinitionCollection value) => functionDefinitions = value;
    /// <summary>
    /// True while the static instance slot is still null. Nothing here creates it.
    /// </summary>
    internal static bool IsInstanceUnset()=> instance == null;
    /// <summary>
    /// Returns the slot as it stands, which may be null.
    /// </summary>
    internal static BuiltinFunctionRegistry GetInstance()=> instance;
  }
}

/*
 * Builds an in-memory catalogue of Python type definitions. It holds built-in classes under an
 * object definition, a second class tree rooted beneath it, and method and field lists for many of
 * them. The constructor runs Initialize, which creates the built-ins before CreateClassTypes
 * because that method and every method list read them through the Get accessors; it then merges
 * both collections into GetTypeDefinitions. Method lists are handed over as Lazy sources, so each
 * GetXMethods body waits until its Value is read. Each list joins hand-written entries with ones
 * CreateMethodsNotInBaseTypes obtains from CreateSpecialMethod for names no ancestor defines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using QuaneniaSoftware.Text.Languages.Python.Reflection;

namespace QuaneniaSoftware.Internal {
	/// <summary>
	/// Each instance creates its own PythonClassDefinition objects during construction, so
	/// definitions from two instances are separate objects even though they are built from the same
	/// strings. All 21 fields are assigned before the constructor returns unless a call throws.
	/// Nothing here reassigns them afterwards, because every setter is private and is called only
	/// from Initialize and the two Create methods.
	/// </summary>
	internal class BuiltinTypes {
        /// <summary>
        /// Merge of globalTypes and memberTypes, made last in Initialize. It leaves out classType
        /// and None, which never enter either collection.
        /// </summary>
        private QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinitionCollection typeDefinitions;
        /// <summary>
        /// The one built-in whose base is stringType rather than objectType, so
        /// CreateMethodsNotInBaseTypes checks two ancestors when building its list.
        /// </summary>
        private QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition strType;
        /// <summary>
        /// A different definition from dictionaryType; each has its own name, objectType as base
        /// and its own method list.
        /// </summary>
        private QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition dictType;
        /// <summary>
        /// Return type of the ReadString(12298) case in CreateSpecialMethod; its hand-written
        /// method list shares many names and parameters with bytesType's.
        /// </summary>
        private QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition intType;
        /// <summary>
        /// Carries two fields typed as itself, with the same names as listType's two fields.
        /// </summary>
        private QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition floatType;
        private QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition boolType;
        /// <summary>
        /// Created with a null base, like objectType and None, and given no method source or field
        /// list anywhere in this class.
        /// </summary>
        private QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition classType;
        /// <summary>
        /// The 70 definitions from CreateClassTypes: rootType, classDefinition, baseType,
        /// instanceDefinition and type01 to type66.
        /// </summary>
        private QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinitionCollection memberTypes;
        /// <summary>
        /// Carries two fields typed as itself, named by ReadString(43610) and ReadString(43788),
        /// the same indices floatType uses.
        /// </summary>
        private QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition listType;
        private QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition setType;
        /// <summary>
        /// Base of strType and of no other definition here; it gets its own method list and four
        /// fields, each typed as stringType itself.
        /// </summary>
        private QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition stringType;
        /// <summary>
        /// Return type of two CreateSpecialMethod cases and of several hand-written entries in the
        /// bytes, int, dict, exception and dictionary lists.
        /// </summary>
        private QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition sequenceType;
        private QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition exceptionType;
        /// <summary>
        /// Backing store of the None property; created with a null base, with no methods or fields
        /// attached and no place in globalTypes.
        /// </summary>
        private QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition noneType;
        /// <summary>
        /// Root of both hierarchies: fourteen built-ins and rootType name it as base, so it must be
        /// assigned before any of them is constructed.
        /// </summary>
        private QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition objectType;
        /// <summary>
        /// The 16 built-ins listed at the end of the creation steps in CreateBuiltinTypes;
        /// classType and None are created there but not included.
        /// </summary>
        private QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinitionCollection globalTypes;
        private QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition functionType;
        private QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition moduleType;
        /// <summary>
        /// Used as return type and field type in many places across both Create methods, so it must
        /// be assigned before CreateClassTypes runs.
        /// </summary>
        private QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition bytesType;
        /// <summary>
        /// Backing store of the Tuple property. Besides being a global type, it serves as a return
        /// type and a field type in both Create methods and in several method lists.
        /// </summary>
        private QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition tupleType;
        /// <summary>
        /// Gets the longest field list of the built-ins, twelve entries, and a method list whose
        /// names list contains every one of those field names.
        /// </summary>
        private QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition dictionaryType;
		/// <summary>
		/// Initialize does all the work, so a new instance is complete on return except for method
		/// lists still held inside Lazy sources.
		/// </summary>
		public BuiltinTypes() {
			Initialize();
		}
        /// <summary>
        /// Returns a new ReflectionFunctionDefinition for a name it recognises, or null for any
        /// other name. The switch narrows candidates by StringHasher.ComputeStringHash(name) and
        /// then confirms with C# string equality against ResourceCipher.ReadString, which compares
        /// ordinally. ownerType matters only in cases whose return type is the requesting type; for
        /// all others the result is the same whichever type asks. Each call builds a fresh
        /// definition and parameter array, while the static ParameterDefinition members such as
        /// PlainParameter are shared by every result.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        private ReflectionFunctionDefinition CreateSpecialMethod(QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition ownerType, string name) {
            // The hash only narrows the search. Each case still compares the name text, so a name
            // that shares a hash with a case but differs in text falls through to the final return
            // null.
            switch (StringHasher.ComputeStringHash(name)) {
                case 2727904705u:
                    // One of four cases built with the six-argument constructor and flags true,
                    // false; these four are also the only ones here whose parameter list does not
                    // begin with PlainParameter. This one takes only TupleParameter and
                    // DictionaryParameter and returns objectType.
                    if (name == ResourceCipher.ReadString(12224)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12224), ResourceCipher.ReadString(14584), true, false, GetObjectType(), new IParameterDefinition[] {ParameterDefinition.TupleParameter, ParameterDefinition.DictionaryParameter}); }
                    break;
                case 1435211995u:
                    // Null return type with plain, tuple and dictionary parameters. Every
                    // GetXMethods list opens with its own hand-written entry of this same name
                    // returning the owning type. A list may therefore carry more than one
                    // definition per name, as several explicit lists already do.
                    if (name == ResourceCipher.ReadString(676)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(676), ResourceCipher.ReadString(14658), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, ParameterDefinition.TupleParameter, ParameterDefinition.DictionaryParameter}); }
                    break;
                case 3613399834u:
                    if (name == ResourceCipher.ReadString(12242)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12242), ResourceCipher.ReadString(14734), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 3054596242u:
                    // This case and the next return bytesType from the same single PlainParameter
                    // shape; only the name and second string differ.
                    if (name == ResourceCipher.ReadString(12260)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12260), ResourceCipher.ReadString(14838), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 115457856u:
                    if (name == ResourceCipher.ReadString(12280)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12280), ResourceCipher.ReadString(14954), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 509778076u:
                    // The only case returning intType.
                    if (name == ResourceCipher.ReadString(12298)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12298), ResourceCipher.ReadString(15070), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 1385759042u:
                    // Adds one required parameter named by ReadString(5624) after PlainParameter,
                    // and returns bytesType like the two cases before it.
                    if (name == ResourceCipher.ReadString(12320)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12320), ResourceCipher.ReadString(15174), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(5624), ParameterDefinitionKind.Required)}); }
                    break;
                case 1168005209u:
                    // First of six consecutive cases, up to ReadString(12424), with one shape:
                    // strType result, PlainParameter, then a required parameter named by
                    // ReadString(15426). That parameter name is also the required second parameter
                    // of every ownerType case from ReadString(13040) through ReadString(13928).
                    if (name == ResourceCipher.ReadString(12344)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12344), ResourceCipher.ReadString(15288), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 1731265726u:
                    if (name == ResourceCipher.ReadString(12360)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12360), ResourceCipher.ReadString(15440), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 3535483383u:
                    if (name == ResourceCipher.ReadString(12376)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12376), ResourceCipher.ReadString(15596), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 1816139100u:
                    if (name == ResourceCipher.ReadString(12392)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12392), ResourceCipher.ReadString(15722), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 347697534u:
                    if (name == ResourceCipher.ReadString(12408)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12408), ResourceCipher.ReadString(15852), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 4079301145u:
                    if (name == ResourceCipher.ReadString(12424)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12424), ResourceCipher.ReadString(15996), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 2379686449u:
                    // Returns stringType, which is a different definition from the strType
                    // returned by the six cases above; the two are easy to confuse when editing
                    // return types.
                    if (name == ResourceCipher.ReadString(12440)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12440), ResourceCipher.ReadString(16158), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 1285918981u:
                    // Returns strType from PlainParameter alone, unlike the six strType cases
                    // above that also require a second parameter.
                    if (name == ResourceCipher.ReadString(12460)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12460), ResourceCipher.ReadString(16230), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 2181997248u:
                    // This case and the next share one shape: objectType result, PlainParameter,
                    // then required ReadString(3980). The same index names a field on type07,
                    // type11 and type17 in CreateClassTypes.
                    if (name == ResourceCipher.ReadString(12480)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12480), ResourceCipher.ReadString(16314), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(3980), ParameterDefinitionKind.Required)}); }
                    break;
                case 2027358757u:
                    if (name == ResourceCipher.ReadString(12506)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12506), ResourceCipher.ReadString(16478), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(3980), ParameterDefinitionKind.Required)}); }
                    break;
                case 3791524740u:
                    // Null return type with two required parameters, ReadString(3980) then
                    // ReadString(1380); the next case keeps only the first of these.
                    if (name == ResourceCipher.ReadString(12542)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12542), ResourceCipher.ReadString(16646), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(3980), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(1380), ParameterDefinitionKind.Required)}); }
                    break;
                case 880778501u:
                    if (name == ResourceCipher.ReadString(12568)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12568), ResourceCipher.ReadString(16748), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(3980), ParameterDefinitionKind.Required)}); }
                    break;
                case 1506746792u:
                    // Returns sequenceType from PlainParameter alone; the ReadString(14552) case
                    // near the end also returns sequenceType, but with an empty second string.
                    if (name == ResourceCipher.ReadString(12594)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12594), ResourceCipher.ReadString(16824), GetSequenceType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 2513768075u:
                    // Uses two parameter names, ReadString(17152) and ReadString(17172), that
                    // recur in the next three cases in other combinations and positions.
                    if (name == ResourceCipher.ReadString(12612)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12612), ResourceCipher.ReadString(16884), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(17152), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(17172), ParameterDefinitionKind.Required)}); }
                    break;
                case 1245614047u:
                    // Null return with ReadString(17152) and ReadString(1380), mirroring the
                    // ReadString(3980) and ReadString(1380) pairing of the ReadString(12542) case.
                    if (name == ResourceCipher.ReadString(12630)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12630), ResourceCipher.ReadString(17186), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(17152), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(1380), ParameterDefinitionKind.Required)}); }
                    break;
                case 3039097302u:
                    if (name == ResourceCipher.ReadString(12648)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12648), ResourceCipher.ReadString(17376), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(17152), ParameterDefinitionKind.Required)}); }
                    break;
                case 3788090783u:
                    // Here ReadString(17172) comes before ReadString(3980); parameters keep the
                    // order written in the array.
                    if (name == ResourceCipher.ReadString(12672)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12672), ResourceCipher.ReadString(17528), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(17172), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(3980), ParameterDefinitionKind.Required)}); }
                    break;
                case 1940413346u:
                    // Six-argument form without PlainParameter and with null return type; its
                    // single required parameter, ReadString(17828), also opens the ReadString(696)
                    // case below.
                    if (name == ResourceCipher.ReadString(12700)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12700), ResourceCipher.ReadString(17722), true, false, null, new IParameterDefinition[] {new ParameterDefinition(ResourceCipher.ReadString(17828), ParameterDefinitionKind.Required)}); }
                    break;
                case 1218621038u:
                    // Returns strType with required ReadString(17152), the same parameter name
                    // used by the three cases starting at ReadString(12612).
                    if (name == ResourceCipher.ReadString(12738)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12738), ResourceCipher.ReadString(17838), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(17152), ParameterDefinitionKind.Required)}); }
                    break;
                case 2442830441u:
                    // ReadString(18190) is also the lone parameter of the ReadString(14516) case,
                    // which is built with the six-argument form.
                    if (name == ResourceCipher.ReadString(12776)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12776), ResourceCipher.ReadString(18014), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(18190), ParameterDefinitionKind.Required)}); }
                    break;
                case 1136747711u:
                    // Name read at 696, an index that several names lists request (sequence,
                    // tuple, module, set, bool). There is no PlainParameter; two required
                    // parameters follow, ReadString(17828) and ReadString(7916).
                    if (name == ResourceCipher.ReadString(696)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(696), ResourceCipher.ReadString(18210), true, false, GetObjectType(), new IParameterDefinition[] {new ParameterDefinition(ResourceCipher.ReadString(17828), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(7916), ParameterDefinitionKind.Required)}); }
                    break;
                case 2848915329u:
                    // Same parameter shape and null return type as the ReadString(676) case;
                    // GetDictionaryMethods requests this name.
                    if (name == ResourceCipher.ReadString(12814)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12814), ResourceCipher.ReadString(18412), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, ParameterDefinition.TupleParameter, ParameterDefinition.DictionaryParameter}); }
                    break;
                case 1011779032u:
                    // This case and the next return stringType from PlainParameter alone and
                    // differ only in name and second string.
                    if (name == ResourceCipher.ReadString(12834)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12834), ResourceCipher.ReadString(18514), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 669727171u:
                    if (name == ResourceCipher.ReadString(12852)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12852), ResourceCipher.ReadString(18582), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 4193144116u:
                    // Name read at 734; returns objectType and requires ReadString(7916), the same
                    // name that is the second parameter of the ReadString(696) case.
                    if (name == ResourceCipher.ReadString(734)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(734), ResourceCipher.ReadString(18778), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(7916), ParameterDefinitionKind.Required)}); }
                    break;
                case 4283396448u:
                    // First of three null-returning cases built around required ReadString(7916):
                    // this one adds required ReadString(1380), while the next two take
                    // ReadString(7916) alone.
                    if (name == ResourceCipher.ReadString(12886)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12886), ResourceCipher.ReadString(18870), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(7916), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(1380), ParameterDefinitionKind.Required)}); }
                    break;
                case 994174665u:
                    if (name == ResourceCipher.ReadString(12912)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12912), ResourceCipher.ReadString(18962), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(7916), ParameterDefinitionKind.Required)}); }
                    break;
                case 2259574239u:
                    if (name == ResourceCipher.ReadString(12938)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12938), ResourceCipher.ReadString(19050), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(7916), ParameterDefinitionKind.Required)}); }
                    break;
                case 1315116231u:
                    // This case and the next return objectType from PlainParameter alone.
                    if (name == ResourceCipher.ReadString(12964)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12964), ResourceCipher.ReadString(19266), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 1521118391u:
                    if (name == ResourceCipher.ReadString(12984)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(12984), ResourceCipher.ReadString(19438), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 3643248176u:
                    // The only case with parameter ReadString(19746); returns strType.
                    if (name == ResourceCipher.ReadString(13012)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13012), ResourceCipher.ReadString(19638), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(19746), ParameterDefinitionKind.Required)}); }
                    break;
                case 4095553004u:
                    // ownerType becomes the return type. The same name therefore yields listType
                    // when GetListMethods asks and floatType when GetFloatMethods asks, both of
                    // which pass ReadString(13040). The cases from here through ReadString(13316)
                    // and those from ReadString(13332) through ReadString(13634) form fourteen
                    // pairs. The n-th case of the second run reuses the second string and
                    // parameters of the n-th case of the first run; only the name changes.
                    if (name == ResourceCipher.ReadString(13040)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13040), ResourceCipher.ReadString(19758), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 1063678069u:
                    if (name == ResourceCipher.ReadString(13058)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13058), ResourceCipher.ReadString(19882), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 4259311073u:
                    if (name == ResourceCipher.ReadString(13076)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13076), ResourceCipher.ReadString(20010), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 752914493u:
                    if (name == ResourceCipher.ReadString(13094)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13094), ResourceCipher.ReadString(20144), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 180162592u:
                    if (name == ResourceCipher.ReadString(13118)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13118), ResourceCipher.ReadString(20292), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 1989263136u:
                    if (name == ResourceCipher.ReadString(13144)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13144), ResourceCipher.ReadString(20424), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 2096159615u:
                    if (name == ResourceCipher.ReadString(13172)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13172), ResourceCipher.ReadString(20558), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 1177436592u:
                    if (name == ResourceCipher.ReadString(13190)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13190), ResourceCipher.ReadString(20678), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 539575117u:
                    // One of three ownerType cases, with ReadString(13522) and ReadString(13816),
                    // that add an optional third parameter ReadString(20942) after the required
                    // one.
                    if (name == ResourceCipher.ReadString(13214)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13214), ResourceCipher.ReadString(20826), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(20942), ParameterDefinitionKind.Optional)}); }
                    break;
                case 3310994941u:
                    if (name == ResourceCipher.ReadString(13232)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13232), ResourceCipher.ReadString(20958), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 843764927u:
                    if (name == ResourceCipher.ReadString(13256)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13256), ResourceCipher.ReadString(21084), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 4076878954u:
                    if (name == ResourceCipher.ReadString(13280)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13280), ResourceCipher.ReadString(21212), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 2772976478u:
                    if (name == ResourceCipher.ReadString(13298)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13298), ResourceCipher.ReadString(21344), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 972338184u:
                    if (name == ResourceCipher.ReadString(13316)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13316), ResourceCipher.ReadString(21494), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 1391788620u:
                    // Starts the second run of the pairing: same second string ReadString(19758)
                    // and parameters as the ReadString(13040) case, different name.
                    if (name == ResourceCipher.ReadString(13332)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13332), ResourceCipher.ReadString(19758), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 486660565u:
                    if (name == ResourceCipher.ReadString(13352)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13352), ResourceCipher.ReadString(19882), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 1576438209u:
                    if (name == ResourceCipher.ReadString(13372)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13372), ResourceCipher.ReadString(20010), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 1283301533u:
                    if (name == ResourceCipher.ReadString(13392)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13392), ResourceCipher.ReadString(20144), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 4146621824u:
                    if (name == ResourceCipher.ReadString(13418)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13418), ResourceCipher.ReadString(20292), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 2690714880u:
                    if (name == ResourceCipher.ReadString(13446)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13446), ResourceCipher.ReadString(20424), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 3708150879u:
                    if (name == ResourceCipher.ReadString(13476)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13476), ResourceCipher.ReadString(20558), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 2325312912u:
                    if (name == ResourceCipher.ReadString(13496)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13496), ResourceCipher.ReadString(20678), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 4257524909u:
                    // Counterpart of the ReadString(13214) case, keeping its optional third
                    // parameter ReadString(20942).
                    if (name == ResourceCipher.ReadString(13522)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13522), ResourceCipher.ReadString(20826), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(20942), ParameterDefinitionKind.Optional)}); }
                    break;
                case 2311439197u:
                    if (name == ResourceCipher.ReadString(13542)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13542), ResourceCipher.ReadString(20958), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 2707019551u:
                    if (name == ResourceCipher.ReadString(13568)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13568), ResourceCipher.ReadString(21084), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 1797675210u:
                    if (name == ResourceCipher.ReadString(13594)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13594), ResourceCipher.ReadString(21212), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 90000446u:
                    if (name == ResourceCipher.ReadString(13614)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13614), ResourceCipher.ReadString(21344), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 3303878760u:
                    if (name == ResourceCipher.ReadString(13634)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13634), ResourceCipher.ReadString(21494), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 1249184219u:
                    // From here through ReadString(13928), the ownerType cases keep the
                    // two-parameter shape, but each has its own second string.
                    if (name == ResourceCipher.ReadString(13652)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13652), ResourceCipher.ReadString(21624), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 1207043394u:
                    if (name == ResourceCipher.ReadString(13672)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13672), ResourceCipher.ReadString(21790), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 3232959998u:
                    if (name == ResourceCipher.ReadString(13692)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13692), ResourceCipher.ReadString(21960), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 160429928u:
                    if (name == ResourceCipher.ReadString(13712)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13712), ResourceCipher.ReadString(22136), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 3666662691u:
                    if (name == ResourceCipher.ReadString(13738)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13738), ResourceCipher.ReadString(22326), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 2713261449u:
                    if (name == ResourceCipher.ReadString(13766)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13766), ResourceCipher.ReadString(22500), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 356089416u:
                    if (name == ResourceCipher.ReadString(13796)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13796), ResourceCipher.ReadString(22676), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 235534702u:
                    // Third case with optional ReadString(20942) after the required
                    // ReadString(15426).
                    if (name == ResourceCipher.ReadString(13816)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13816), ResourceCipher.ReadString(22838), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(20942), ParameterDefinitionKind.Optional)}); }
                    break;
                case 2014817836u:
                    if (name == ResourceCipher.ReadString(13836)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13836), ResourceCipher.ReadString(22996), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 553165798u:
                    if (name == ResourceCipher.ReadString(13862)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13862), ResourceCipher.ReadString(23164), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 3969605301u:
                    if (name == ResourceCipher.ReadString(13888)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13888), ResourceCipher.ReadString(23334), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 1510341821u:
                    if (name == ResourceCipher.ReadString(13908)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13908), ResourceCipher.ReadString(23508), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 4255196657u:
                    if (name == ResourceCipher.ReadString(13928)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13928), ResourceCipher.ReadString(23700), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}); }
                    break;
                case 2954155825u:
                    // This case and the next three return ownerType from PlainParameter alone.
                    if (name == ResourceCipher.ReadString(13946)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13946), ResourceCipher.ReadString(23872), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 2878123745u:
                    if (name == ResourceCipher.ReadString(13964)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13964), ResourceCipher.ReadString(23934), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 4171021835u:
                    if (name == ResourceCipher.ReadString(13982)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(13982), ResourceCipher.ReadString(24008), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 416306097u:
                    if (name == ResourceCipher.ReadString(14000)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14000), ResourceCipher.ReadString(24088), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 710125519u:
                    // The only case returning floatType.
                    if (name == ResourceCipher.ReadString(14024)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14024), ResourceCipher.ReadString(24152), GetFloatType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 1837566786u:
                    if (name == ResourceCipher.ReadString(14050)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14050), ResourceCipher.ReadString(24250), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 295867445u:
                    // The only case returning listType.
                    if (name == ResourceCipher.ReadString(14068)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14068), ResourceCipher.ReadString(24340), GetListType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 2603063383u:
                    if (name == ResourceCipher.ReadString(14090)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14090), ResourceCipher.ReadString(24434), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 886266343u:
                    // The only ownerType case whose second parameter, ReadString(24678), is
                    // optional rather than required.
                    if (name == ResourceCipher.ReadString(14112)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14112), ResourceCipher.ReadString(24622), ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(24678), ParameterDefinitionKind.Optional)}); }
                    break;
                case 3195253385u:
                    // This case and the next two pass String.Empty as second string and return
                    // ownerType from PlainParameter alone.
                    if (name == ResourceCipher.ReadString(14134)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14134), String.Empty, ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 1450457949u:
                    if (name == ResourceCipher.ReadString(14156)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14156), String.Empty, ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 172500016u:
                    if (name == ResourceCipher.ReadString(14178)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14178), String.Empty, ownerType, new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 3501740997u:
                    // This case and ReadString(14306) share second string ReadString(24684) and
                    // signature. The next case and ReadString(14330) likewise share
                    // ReadString(24786) and a four-entry parameter list.
                    if (name == ResourceCipher.ReadString(14198)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14198), ResourceCipher.ReadString(24684), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 2431763553u:
                    // Three required parameters after PlainParameter: ReadString(24886),
                    // ReadString(24906), ReadString(24928). Returns objectType.
                    if (name == ResourceCipher.ReadString(14220)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14220), ResourceCipher.ReadString(24786), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(24886), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(24906), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(24928), ParameterDefinitionKind.Required)}); }
                    break;
                case 3038873529u:
                    if (name == ResourceCipher.ReadString(14240)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14240), ResourceCipher.ReadString(24950), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 870320990u:
                    if (name == ResourceCipher.ReadString(14262)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14262), ResourceCipher.ReadString(25066), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 736679465u:
                    if (name == ResourceCipher.ReadString(14284)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14284), ResourceCipher.ReadString(25148), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 2813730086u:
                    if (name == ResourceCipher.ReadString(14306)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14306), ResourceCipher.ReadString(24684), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 4091246228u:
                    if (name == ResourceCipher.ReadString(14330)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14330), ResourceCipher.ReadString(24786), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(24886), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(24906), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(24928), ParameterDefinitionKind.Required)}); }
                    break;
                case 19464414u:
                    // Empty second string with null return type; the only case combining the two.
                    if (name == ResourceCipher.ReadString(14352)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14352), String.Empty, null, new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 3082000788u:
                    if (name == ResourceCipher.ReadString(14384)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14384), ResourceCipher.ReadString(25276), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 521374531u:
                    if (name == ResourceCipher.ReadString(14412)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14412), ResourceCipher.ReadString(25464), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 2749498297u:
                    // Reuses ReadString(25464) as second string from the case before and adds
                    // required ReadString(25600).
                    if (name == ResourceCipher.ReadString(14436)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14436), ResourceCipher.ReadString(25464), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(25600), ParameterDefinitionKind.Required)}); }
                    break;
                case 2308330092u:
                    // The only case returning boolType. Besides PlainParameter it requires
                    // ReadString(3980), ReadString(25620) and ReadString(25634);
                    // GetDictionaryMethods requests it.
                    if (name == ResourceCipher.ReadString(14466)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14466), String.Empty, GetBoolType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(3980), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(25620), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(25634), ParameterDefinitionKind.Required)}); }
                    break;
                case 113078737u:
                    if (name == ResourceCipher.ReadString(14492)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14492), ResourceCipher.ReadString(25650), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
                case 1583212996u:
                    // Last of the four flag cases: strType result from the single required
                    // parameter ReadString(18190).
                    if (name == ResourceCipher.ReadString(14516)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14516), ResourceCipher.ReadString(25754), true, false, GetStrType(), new IParameterDefinition[] {new ParameterDefinition(ResourceCipher.ReadString(18190), ParameterDefinitionKind.Required)}); }
                    break;
                case 3069939827u:
                    // Empty second string with sequenceType; GetDictionaryMethods requests it.
                    if (name == ResourceCipher.ReadString(14552)) { return new ReflectionFunctionDefinition(ResourceCipher.ReadString(14552), String.Empty, GetSequenceType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}); }
                    break;
            }
            // Reached for any name without a matching case, including a hash match whose text
            // differs. CreateMethodsNotInBaseTypes drops such nulls, so unmatched names in a names
            // list add nothing.
            return null;
        }
        /// <summary>
        /// Returns one CreateSpecialMethod result for each distinct name that no ancestor of type
        /// already lists in its Methods and that CreateSpecialMethod recognises. The walk follows
        /// only the first BaseTypes entry at each level and stops at an ancestor that is not a
        /// PythonClassDefinition. Because it reads each ancestor's Methods, building one list can
        /// cause an ancestor's list to be built first. Example: for strType, created with base
        /// stringType, a name is skipped when stringType or objectType already has a method with
        /// that name.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> CreateMethodsNotInBaseTypes(QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition type, params string[] names) {
            // Filled eagerly, so the ancestor checks and CreateSpecialMethod calls all happen
            // during this call, not later when the caller's Union is enumerated.
            List<ReflectionFunctionDefinition> result = new List<ReflectionFunctionDefinition>();
            // Distinct means a name repeated in the array is checked and created once. An empty
            // array gives an empty list, and a null array makes Distinct throw
            // ArgumentNullException.
            foreach (string name in names.Distinct()) {
                // Reset for every name; stays false when type has no PythonClassDefinition base.
                bool definedInBase = false;
                // Starts at the first declared base only. The 'as' cast yields null for a base of
                // any other ITypeDefinition class, which ends the walk at once.
                PythonClassDefinition baseType = type.BaseTypes.FirstOrDefault() as PythonClassDefinition;
                while (baseType != null) {
                    // Compares Name by string equality. One matching method anywhere up the chain
                    // is enough to skip the name, whatever its parameters or return type.
                    if (baseType.Methods.Any(m => m.Name == name)) {
                        definedInBase = true;
                    }
                    // Moves one level up; the loop ends when a level has no base or its first base
                    // is not a PythonClassDefinition.
                    baseType = baseType.BaseTypes.FirstOrDefault() as PythonClassDefinition;
                }
                // Only names absent from every visited ancestor reach CreateSpecialMethod, so a
                // name already present on an ancestor gets no new definition on this type.
                if (!definedInBase) {
                    // type is passed as owner, so the cases that return ownerType give this type
                    // as the return type.
                    ReflectionFunctionDefinition method = CreateSpecialMethod(type, name);
                    // Null means CreateSpecialMethod has no case for the name; such names are
                    // dropped without notice.
                    if (method != null) {
                        result.Add(method);
                    }
                }
            }
            // May be empty when every name is either present on an ancestor or unknown to
            // CreateSpecialMethod.
            return result;
        }
        /// <summary>
        /// Fixed three-step order: CreateBuiltinTypes assigns every built-in field,
        /// CreateClassTypes builds the second tree on top of objectType, bytesType, stringType and
        /// Tuple, and then both collections are merged. Swapping the first two calls would give
        /// rootType a null base and store null as return and field types, since CreateClassTypes
        /// reads those fields directly.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        private void Initialize() {
            CreateBuiltinTypes();
            CreateClassTypes();
            // Union yields the 16 global types first, then the 70 member types, dropping any item
            // the default comparer finds equal to one already yielded. ToArray takes a snapshot
            // before TypeDefinitionCollection.Create receives it.
            SetTypeDefinitions(TypeDefinitionCollection.Create(
				GetGlobalTypes().Union(GetMemberTypes()).ToArray())
			);
        }
        /// <summary>
        /// Builds 70 PythonClassDefinition objects into a tree under rootType and stores them as
        /// memberTypes. It then attaches field lists to eleven of them and Lazy method lists to
        /// three. It reads objectType, bytesType, stringType and Tuple, so it must run after
        /// CreateBuiltinTypes. The three method lists are lambdas capturing local definitions,
        /// which lets one entry in each of two lists use its own definition as return type.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1809:AvoidExcessiveLocals")]
        private void CreateClassTypes() {
            // The only definition here whose base comes from outside this method: objectType.
            // Every other definition's chain of bases ends at rootType and so at objectType;
            // classDefinition, baseType, type10, type15 and type29 derive from rootType directly.
            PythonClassDefinition rootType = new PythonClassDefinition(ResourceCipher.ReadString(25914), GetObjectType(), ResourceCipher.ReadString(25944));
            // Shares its third argument, ReadString(26074), with instanceDefinition.
            PythonClassDefinition classDefinition = new PythonClassDefinition(ResourceCipher.ReadString(26034), rootType, ResourceCipher.ReadString(26074));
            // Common base for most definitions below; only those deriving from rootType directly,
            // or from a descendant, bypass it.
            PythonClassDefinition baseType = new PythonClassDefinition(ResourceCipher.ReadString(26184), rootType, ResourceCipher.ReadString(26206));
            // Derives from baseType, not rootType as classDefinition does; its Lazy method list
            // mirrors classDefinition's except for the return type of the last entry.
            PythonClassDefinition instanceDefinition = new PythonClassDefinition(ResourceCipher.ReadString(26490), baseType, ResourceCipher.ReadString(26074));
            // Each definition names an earlier local as base, and C# does not allow a local to be
            // used before its declaration, so the tree fixes the creation order. type01 is base
            // for type09, type20 and type36.
            PythonClassDefinition type01 = new PythonClassDefinition(ResourceCipher.ReadString(26522), baseType, ResourceCipher.ReadString(26556));
            PythonClassDefinition type02 = new PythonClassDefinition(ResourceCipher.ReadString(26742), baseType, ResourceCipher.ReadString(26768));
            // type03 is base for type13 and type14.
            PythonClassDefinition type03 = new PythonClassDefinition(ResourceCipher.ReadString(26890), baseType, ResourceCipher.ReadString(26916));
            // type04 is base for type18 and type21.
            PythonClassDefinition type04 = new PythonClassDefinition(ResourceCipher.ReadString(27142), baseType, ResourceCipher.ReadString(27170));
            // type05 is base for type32, which in turn is base for type33, type34 and type35.
            PythonClassDefinition type05 = new PythonClassDefinition(ResourceCipher.ReadString(27338), baseType, ResourceCipher.ReadString(27362));
            PythonClassDefinition type06 = new PythonClassDefinition(ResourceCipher.ReadString(27600), baseType, ResourceCipher.ReadString(27632));
            PythonClassDefinition type07 = new PythonClassDefinition(ResourceCipher.ReadString(27712), baseType, ResourceCipher.ReadString(27744));
            PythonClassDefinition type08 = new PythonClassDefinition(ResourceCipher.ReadString(27858), baseType, ResourceCipher.ReadString(27878));
            // Second level: derives from type01, so its chain of bases is type01, baseType,
            // rootType, objectType.
            PythonClassDefinition type09 = new PythonClassDefinition(ResourceCipher.ReadString(28070), type01, ResourceCipher.ReadString(28110));
            // One of three typeNN definitions directly under rootType, with type15 and type29.
            PythonClassDefinition type10 = new PythonClassDefinition(ResourceCipher.ReadString(28204), rootType, ResourceCipher.ReadString(28234));
            // type11 is base for type12 and later receives two bytesType fields.
            PythonClassDefinition type11 = new PythonClassDefinition(ResourceCipher.ReadString(28340), baseType, ResourceCipher.ReadString(28366));
            PythonClassDefinition type12 = new PythonClassDefinition(ResourceCipher.ReadString(28646), type11, ResourceCipher.ReadString(28688));
            PythonClassDefinition type13 = new PythonClassDefinition(ResourceCipher.ReadString(28872), type03, ResourceCipher.ReadString(28896));
            PythonClassDefinition type14 = new PythonClassDefinition(ResourceCipher.ReadString(28998), type03, ResourceCipher.ReadString(29018));
            PythonClassDefinition type15 = new PythonClassDefinition(ResourceCipher.ReadString(29182), rootType, ResourceCipher.ReadString(29220));
            PythonClassDefinition type16 = new PythonClassDefinition(ResourceCipher.ReadString(29312), baseType, ResourceCipher.ReadString(29338));
            // type17 is base for type31 and later receives one field.
            PythonClassDefinition type17 = new PythonClassDefinition(ResourceCipher.ReadString(29562), baseType, ResourceCipher.ReadString(29584));
            PythonClassDefinition type18 = new PythonClassDefinition(ResourceCipher.ReadString(29684), type04, ResourceCipher.ReadString(29726));
            // type19 is base for eleven definitions: type40, type41, type42 and type47 to type54.
            PythonClassDefinition type19 = new PythonClassDefinition(ResourceCipher.ReadString(29888), baseType, ResourceCipher.ReadString(29906));
            PythonClassDefinition type20 = new PythonClassDefinition(ResourceCipher.ReadString(30032), type01, ResourceCipher.ReadString(30062));
            PythonClassDefinition type21 = new PythonClassDefinition(ResourceCipher.ReadString(30228), type04, ResourceCipher.ReadString(30260));
            PythonClassDefinition type22 = new PythonClassDefinition(ResourceCipher.ReadString(30426), baseType, ResourceCipher.ReadString(30458));
            PythonClassDefinition type23 = new PythonClassDefinition(ResourceCipher.ReadString(30782), baseType, ResourceCipher.ReadString(30812));
            PythonClassDefinition type24 = new PythonClassDefinition(ResourceCipher.ReadString(31092), baseType, ResourceCipher.ReadString(31132));
            PythonClassDefinition type25 = new PythonClassDefinition(ResourceCipher.ReadString(31308), baseType, ResourceCipher.ReadString(31334));
            PythonClassDefinition type26 = new PythonClassDefinition(ResourceCipher.ReadString(31436), type25, ResourceCipher.ReadString(31472));
            // Gives one of the longest chains here, five bases deep: type26, type25, baseType,
            // rootType, objectType.
            PythonClassDefinition type27 = new PythonClassDefinition(ResourceCipher.ReadString(31600), type26, ResourceCipher.ReadString(31620));
            PythonClassDefinition type28 = new PythonClassDefinition(ResourceCipher.ReadString(31768), baseType, ResourceCipher.ReadString(31794));
            PythonClassDefinition type29 = new PythonClassDefinition(ResourceCipher.ReadString(31902), rootType, ResourceCipher.ReadString(31926));
            PythonClassDefinition type30 = new PythonClassDefinition(ResourceCipher.ReadString(31998), baseType, ResourceCipher.ReadString(32020));
            PythonClassDefinition type31 = new PythonClassDefinition(ResourceCipher.ReadString(32190), type17, ResourceCipher.ReadString(32228));
            // Middle of the chain type05, type32 and its three children; type32 later receives
            // five fields.
            PythonClassDefinition type32 = new PythonClassDefinition(ResourceCipher.ReadString(32476), type05, ResourceCipher.ReadString(32504));
            PythonClassDefinition type33 = new PythonClassDefinition(ResourceCipher.ReadString(32636), type32, ResourceCipher.ReadString(32676));
            PythonClassDefinition type34 = new PythonClassDefinition(ResourceCipher.ReadString(32798), type32, ResourceCipher.ReadString(32838));
            PythonClassDefinition type35 = new PythonClassDefinition(ResourceCipher.ReadString(32960), type32, ResourceCipher.ReadString(33006));
            PythonClassDefinition type36 = new PythonClassDefinition(ResourceCipher.ReadString(33134), type01, ResourceCipher.ReadString(33172));
            PythonClassDefinition type37 = new PythonClassDefinition(ResourceCipher.ReadString(33324), baseType, ResourceCipher.ReadString(33360));
            PythonClassDefinition type38 = new PythonClassDefinition(ResourceCipher.ReadString(33506), baseType, ResourceCipher.ReadString(33524));
            PythonClassDefinition type39 = new PythonClassDefinition(ResourceCipher.ReadString(33650), baseType, ResourceCipher.ReadString(33678));
            PythonClassDefinition type40 = new PythonClassDefinition(ResourceCipher.ReadString(33770), type19, ResourceCipher.ReadString(33804));
            PythonClassDefinition type41 = new PythonClassDefinition(ResourceCipher.ReadString(33998), type19, ResourceCipher.ReadString(34036));
            PythonClassDefinition type42 = new PythonClassDefinition(ResourceCipher.ReadString(34142), type19, ResourceCipher.ReadString(34176));
            // type42, itself under type19, is base for type43 to type46.
            PythonClassDefinition type43 = new PythonClassDefinition(ResourceCipher.ReadString(34266), type42, ResourceCipher.ReadString(34300));
            PythonClassDefinition type44 = new PythonClassDefinition(ResourceCipher.ReadString(34588), type42, ResourceCipher.ReadString(34636));
            PythonClassDefinition type45 = new PythonClassDefinition(ResourceCipher.ReadString(34752), type42, ResourceCipher.ReadString(34800));
            PythonClassDefinition type46 = new PythonClassDefinition(ResourceCipher.ReadString(34916), type42, ResourceCipher.ReadString(34960));
            PythonClassDefinition type47 = new PythonClassDefinition(ResourceCipher.ReadString(35056), type19, ResourceCipher.ReadString(35090));
            PythonClassDefinition type48 = new PythonClassDefinition(ResourceCipher.ReadString(35234), type19, ResourceCipher.ReadString(35272));
            PythonClassDefinition type49 = new PythonClassDefinition(ResourceCipher.ReadString(35402), type19, ResourceCipher.ReadString(35438));
            PythonClassDefinition type50 = new PythonClassDefinition(ResourceCipher.ReadString(35568), type19, ResourceCipher.ReadString(35606));
            PythonClassDefinition type51 = new PythonClassDefinition(ResourceCipher.ReadString(35768), type19, ResourceCipher.ReadString(35808));
            PythonClassDefinition type52 = new PythonClassDefinition(ResourceCipher.ReadString(36028), type19, ResourceCipher.ReadString(36062));
            PythonClassDefinition type53 = new PythonClassDefinition(ResourceCipher.ReadString(36214), type19, ResourceCipher.ReadString(36254));
            PythonClassDefinition type54 = new PythonClassDefinition(ResourceCipher.ReadString(36342), type19, ResourceCipher.ReadString(36370));
            // type55 is base for the eleven definitions type56 to type66.
            PythonClassDefinition type55 = new PythonClassDefinition(ResourceCipher.ReadString(36494), baseType, ResourceCipher.ReadString(36512));
            PythonClassDefinition type56 = new PythonClassDefinition(ResourceCipher.ReadString(36584), type55, ResourceCipher.ReadString(36610));
            PythonClassDefinition type57 = new PythonClassDefinition(ResourceCipher.ReadString(36708), type55, ResourceCipher.ReadString(36748));
            PythonClassDefinition type58 = new PythonClassDefinition(ResourceCipher.ReadString(36852), type55, ResourceCipher.ReadString(36906));
            PythonClassDefinition type59 = new PythonClassDefinition(ResourceCipher.ReadString(37066), type55, ResourceCipher.ReadString(37096));
            PythonClassDefinition type60 = new PythonClassDefinition(ResourceCipher.ReadString(37190), type55, ResourceCipher.ReadString(37222));
            PythonClassDefinition type61 = new PythonClassDefinition(ResourceCipher.ReadString(37336), type55, ResourceCipher.ReadString(37366));
            PythonClassDefinition type62 = new PythonClassDefinition(ResourceCipher.ReadString(37540), type55, ResourceCipher.ReadString(37570));
            PythonClassDefinition type63 = new PythonClassDefinition(ResourceCipher.ReadString(37706), type55, ResourceCipher.ReadString(37738));
            PythonClassDefinition type64 = new PythonClassDefinition(ResourceCipher.ReadString(37828), type55, ResourceCipher.ReadString(37862));
            PythonClassDefinition type65 = new PythonClassDefinition(ResourceCipher.ReadString(37956), type55, ResourceCipher.ReadString(37984));
            PythonClassDefinition type66 = new PythonClassDefinition(ResourceCipher.ReadString(38098), type55, ResourceCipher.ReadString(38132));
            // Collects all 70 definitions. The array order departs from creation order in a few
            // places, such as type04, type05 and type56, but base links were fixed at
            // construction. The later SetFieldDefinitions and SetMethodsSource calls act on these
            // same objects, so the stored collection refers to the updated definitions.
            SetMemberTypes(TypeDefinitionCollection.Create(new ITypeDefinition[] {rootType, classDefinition, baseType, instanceDefinition, type01, type02, type03, type06, type07, type08, type09, type10, type11, type12, type13, type14, type15, type16, type17, type18, type19, type20, type21, type22, type04, type23, type24, type25, type26, type27, type28, type29, type30, type31, type32, type33, type34, type35, type05, type36, type37, type38, type39, type40, type41, type42, type43, type44, type45, type46, type47, type48, type49, type50, type51, type52, type53, type54, type55, type57, type58, type60, type59, type56, type61, type62, type63, type64, type65, type66}));
            // type07 gets two fields, one typed bytesType and one objectType; ReadString(3980) as
            // a field name recurs on type11 and type17.
            type07.SetFieldDefinitions(new ReflectionMemberDefinition[] {new ReflectionMemberDefinition(ResourceCipher.ReadString(3980), ResourceCipher.ReadString(38236), GetBytesType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(38360), ResourceCipher.ReadString(38370), GetObjectType())});
            // Lazy wraps a lambda, so these two definitions are created when its Value is first
            // read, not here; GetBytesType and GetObjectType are read at that time too.
            rootType.SetMethodsSource(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(() => new ReflectionFunctionDefinition[] {
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(79776), ResourceCipher.ReadString(79796), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(80022), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(80034), ResourceCipher.ReadString(80066), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1380), ParameterDefinitionKind.Required)})
            }));
            // Three fields; the first is typed Tuple, which CreateBuiltinTypes has already
            // assigned.
            rootType.SetFieldDefinitions(new ReflectionMemberDefinition[] {new ReflectionMemberDefinition(ResourceCipher.ReadString(2848), ResourceCipher.ReadString(38432), Tuple), new ReflectionMemberDefinition(ResourceCipher.ReadString(38552), ResourceCipher.ReadString(38574), GetObjectType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(38722), ResourceCipher.ReadString(38752), GetObjectType())});
            // The lambda captures the classDefinition local, so the third entry's return type is
            // this very definition; the second entry returns Tuple.
            classDefinition.SetMethodsSource(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(() => new ReflectionFunctionDefinition[] {
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(80234), ResourceCipher.ReadString(80250), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(80432), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(56854), ResourceCipher.ReadString(80444), Tuple, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(80710), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(80732), ResourceCipher.ReadString(80752), classDefinition, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(80710), ParameterDefinitionKind.Required)})
            }));
            // Two fields, typed Tuple and bytesType.
            classDefinition.SetFieldDefinitions(new ReflectionMemberDefinition[] {new ReflectionMemberDefinition(ResourceCipher.ReadString(38916), ResourceCipher.ReadString(38940), Tuple), new ReflectionMemberDefinition(ResourceCipher.ReadString(39088), ResourceCipher.ReadString(39106), GetBytesType())});
            // type40 is the only child of type19 given fields of its own here: one field typed
            // stringType.
            type40.SetFieldDefinitions(new ReflectionMemberDefinition[] {new ReflectionMemberDefinition(ResourceCipher.ReadString(39182), ResourceCipher.ReadString(39222), GetStringType())});
            // Same names, second strings and parameters as classDefinition's list; only the last
            // entry differs, returning instanceDefinition through the captured local.
            instanceDefinition.SetMethodsSource(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(() => new ReflectionFunctionDefinition[] {
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(80234), ResourceCipher.ReadString(80250), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(80432), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(56854), ResourceCipher.ReadString(80444), Tuple, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(80710), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(80732), ResourceCipher.ReadString(80752), instanceDefinition, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(80710), ParameterDefinitionKind.Required)})
            }));
            classDefinition.SetFieldDefinitions(new ReflectionMemberDefinition[] {new ReflectionMemberDefinition(ResourceCipher.ReadString(38916), ResourceCipher.ReadString(38940), Tuple), new ReflectionMemberDefinition(ResourceCipher.ReadString(39088), ResourceCipher.ReadString(39106), GetBytesType())});
            // type11 gets two bytesType fields; its child type12 gets none here.
            type11.SetFieldDefinitions(new ReflectionMemberDefinition[] {new ReflectionMemberDefinition(ResourceCipher.ReadString(3980), ResourceCipher.ReadString(39400), GetBytesType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(39518), ResourceCipher.ReadString(39530), GetBytesType())});
            // type17 gets one field, named by the same index as the first field of type07 and of
            // type11.
            type17.SetFieldDefinitions(new ReflectionMemberDefinition[] {new ReflectionMemberDefinition(ResourceCipher.ReadString(3980), ResourceCipher.ReadString(39636), GetBytesType())});
            // Five fields: one typed objectType, three bytesType and one stringType.
            type19.SetFieldDefinitions(new ReflectionMemberDefinition[] {new ReflectionMemberDefinition(ResourceCipher.ReadString(12028), ResourceCipher.ReadString(39758), GetObjectType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(3748), ResourceCipher.ReadString(39808), GetBytesType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(39886), ResourceCipher.ReadString(39908), GetBytesType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(40000), ResourceCipher.ReadString(40020), GetBytesType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(40160), ResourceCipher.ReadString(40180), GetStringType())});
            // One field named by ReadString(1380), typed objectType.
            type23.SetFieldDefinitions(new ReflectionMemberDefinition[] {new ReflectionMemberDefinition(ResourceCipher.ReadString(1380), ResourceCipher.ReadString(40244), GetObjectType())});
            // Six fields mixing stringType and bytesType; type26 and type27 below it get none
            // here.
            type25.SetFieldDefinitions(new ReflectionMemberDefinition[] {new ReflectionMemberDefinition(ResourceCipher.ReadString(40346), ResourceCipher.ReadString(40370), GetStringType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(40488), ResourceCipher.ReadString(40512), GetStringType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(3748), ResourceCipher.ReadString(40638), GetBytesType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(40742), ResourceCipher.ReadString(40758), GetStringType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(40866), ResourceCipher.ReadString(40882), GetStringType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(40982), ResourceCipher.ReadString(40994), GetBytesType())});
            // One objectType field on a definition directly under rootType.
            type29.SetFieldDefinitions(new ReflectionMemberDefinition[] {new ReflectionMemberDefinition(ResourceCipher.ReadString(41084), ResourceCipher.ReadString(41096), GetObjectType())});
            // Five fields; the third is named by ReadString(2722), the same index used for
            // objectType's own name.
            type32.SetFieldDefinitions(new ReflectionMemberDefinition[] {new ReflectionMemberDefinition(ResourceCipher.ReadString(8534), ResourceCipher.ReadString(41184), GetBytesType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(9184), ResourceCipher.ReadString(41282), GetStringType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(2722), ResourceCipher.ReadString(41382), GetObjectType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(41498), ResourceCipher.ReadString(41514), GetBytesType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(4708), ResourceCipher.ReadString(41608), GetStringType())});
        }
        /// <summary>
        /// Creates the 18 built-in definitions and publishes 16 of them as globalTypes. It then
        /// attaches Lazy method lists to those 16 and field lists to objectType, stringType,
        /// listType, floatType and dictionaryType. Every definition is created before any Lazy is
        /// attached, so when a GetXMethods body later runs, each type it names is already assigned.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        private void CreateBuiltinTypes() {
            // Assigned first, with a null base. Fourteen of the later definitions pass
            // GetObjectType() as base, and any created before this point would receive null.
            SetObjectType(new PythonClassDefinition(ResourceCipher.ReadString(2722), null, ResourceCipher.ReadString(41696)));
            // classType also has a null base and appears neither in globalTypes nor in any method
            // source.
            SetClassType(new PythonClassDefinition(ResourceCipher.ReadString(41744), null, ResourceCipher.ReadString(41768)));
            // None goes through its private property setter: null base, and no methods or fields
            // are attached.
            None = new PythonClassDefinition(ResourceCipher.ReadString(41864), null, ResourceCipher.ReadString(41882));
            // stringType must exist before strType, whose base it is.
            SetStringType(new PythonClassDefinition(ResourceCipher.ReadString(42018), GetObjectType(), ResourceCipher.ReadString(42028)));
            SetListType(new PythonClassDefinition(ResourceCipher.ReadString(42068), GetObjectType(), ResourceCipher.ReadString(42082)));
            SetFloatType(new PythonClassDefinition(ResourceCipher.ReadString(42134), GetObjectType(), ResourceCipher.ReadString(42152)));
            SetSequenceType(new PythonClassDefinition(ResourceCipher.ReadString(7480), GetObjectType(), ResourceCipher.ReadString(42190)));
            // Assigned through the Tuple property; later read as return and field type by both
            // Create methods.
            Tuple = new PythonClassDefinition(ResourceCipher.ReadString(42254), GetObjectType(), ResourceCipher.ReadString(42268));
            SetFunctionType(new PythonClassDefinition(ResourceCipher.ReadString(42338), GetObjectType(), ResourceCipher.ReadString(42352)));
            SetBytesType(new PythonClassDefinition(ResourceCipher.ReadString(42422), GetObjectType(), ResourceCipher.ReadString(42432)));
            SetIntType(new PythonClassDefinition(ResourceCipher.ReadString(42454), GetObjectType(), ResourceCipher.ReadString(42468)));
            // dictType is a separate definition from dictionaryType, created below.
            SetDictType(new PythonClassDefinition(ResourceCipher.ReadString(42548), GetObjectType(), ResourceCipher.ReadString(42570)));
            SetExceptionType(new PythonClassDefinition(ResourceCipher.ReadString(42644), GetObjectType(), ResourceCipher.ReadString(42668)));
            SetModuleType(new PythonClassDefinition(ResourceCipher.ReadString(42798), GetObjectType(), ResourceCipher.ReadString(42808)));
            SetSetType(new PythonClassDefinition(ResourceCipher.ReadString(42874), GetObjectType(), ResourceCipher.ReadString(42896)));
            SetBoolType(new PythonClassDefinition(ResourceCipher.ReadString(42968), GetObjectType(), ResourceCipher.ReadString(42980)));
            // dictionaryType later gets twelve fields, one of which is typed as itself.
            SetDictionaryType(new PythonClassDefinition(ResourceCipher.ReadString(106), GetObjectType(), ResourceCipher.ReadString(43048)));
            // The only built-in whose base is not objectType. It depends on stringType being
            // assigned above; otherwise its base would be null.
            SetStrType(new PythonClassDefinition(ResourceCipher.ReadString(43082), GetStringType(), ResourceCipher.ReadString(43094)));
            // Lists 16 of the 18 definitions, omitting classType and None. The statements that
            // follow attach each global type's method source as a Lazy over its GetXMethods
            // method, plus field lists for five types; every field type they name is already
            // assigned at that point.
            SetGlobalTypes(TypeDefinitionCollection.Create(new ITypeDefinition[] {GetObjectType(), GetStringType(), GetListType(), GetFloatType(), GetSequenceType(), Tuple, GetFunctionType(), GetBytesType(), GetIntType(), GetDictType(), GetExceptionType(), GetModuleType(), GetSetType(), GetBoolType(), GetDictionaryType(), GetStrType()}));
            ((PythonClassDefinition)GetObjectType()).SetMethodsSource(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(GetObjectMethods));
            ((PythonClassDefinition)GetObjectType()).SetFieldDefinitions(new ReflectionMemberDefinition[] {new ReflectionMemberDefinition(ResourceCipher.ReadString(43130), ResourceCipher.ReadString(43152), GetDictionaryType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(43196), ResourceCipher.ReadString(43216), GetBoolType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(43314), ResourceCipher.ReadString(43332), GetBytesType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(43398), ResourceCipher.ReadString(43422), GetBytesType())});
            ((PythonClassDefinition)GetStringType()).SetMethodsSource(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(GetStringMethods));
            ((PythonClassDefinition)GetStringType()).SetFieldDefinitions(new ReflectionMemberDefinition[] {new ReflectionMemberDefinition(ResourceCipher.ReadString(43520), ResourceCipher.ReadString(43546), GetStringType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(43610), ResourceCipher.ReadString(43622), GetStringType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(43704), ResourceCipher.ReadString(43726), GetStringType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(43788), ResourceCipher.ReadString(43800), GetStringType())});
            ((PythonClassDefinition)GetListType()).SetMethodsSource(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(GetListMethods));
            ((PythonClassDefinition)GetListType()).SetFieldDefinitions(new ReflectionMemberDefinition[] {new ReflectionMemberDefinition(ResourceCipher.ReadString(43610), ResourceCipher.ReadString(43622), GetListType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(43788), ResourceCipher.ReadString(43800), GetListType())});
            ((PythonClassDefinition)GetFloatType()).SetMethodsSource(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(GetFloatMethods));
            ((PythonClassDefinition)GetFloatType()).SetFieldDefinitions(new ReflectionMemberDefinition[] {new ReflectionMemberDefinition(ResourceCipher.ReadString(43610), ResourceCipher.ReadString(43622), GetFloatType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(43788), ResourceCipher.ReadString(43800), GetFloatType())});
            ((PythonClassDefinition)GetSequenceType()).SetMethodsSource(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(GetSequenceMethods));
            ((PythonClassDefinition)Tuple).SetMethodsSource(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(GetTupleMethods));
            ((PythonClassDefinition)GetFunctionType()).SetMethodsSource(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(GetFunctionMethods));
            ((PythonClassDefinition)GetBytesType()).SetMethodsSource(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(GetBytesMethods));
            ((PythonClassDefinition)GetIntType()).SetMethodsSource(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(GetIntMethods));
            ((PythonClassDefinition)GetDictType()).SetMethodsSource(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(GetDictMethods));
            ((PythonClassDefinition)GetExceptionType()).SetMethodsSource(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(GetExceptionMethods));
            ((PythonClassDefinition)GetModuleType()).SetMethodsSource(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(GetModuleMethods));
            ((PythonClassDefinition)GetSetType()).SetMethodsSource(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(GetSetMethods));
            ((PythonClassDefinition)GetBoolType()).SetMethodsSource(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(GetBoolMethods));
            ((PythonClassDefinition)GetDictionaryType()).SetMethodsSource(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(GetDictionaryMethods));
            ((PythonClassDefinition)GetDictionaryType()).SetFieldDefinitions(new ReflectionMemberDefinition[] {new ReflectionMemberDefinition(ResourceCipher.ReadString(43872), string.Empty, GetObjectType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(43914), string.Empty, GetDictionaryType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(43934), ResourceCipher.ReadString(43956), Tuple), new ReflectionMemberDefinition(ResourceCipher.ReadString(44096), string.Empty, GetStringType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(44126), string.Empty, GetStringType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(44158), string.Empty, GetStringType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(44180), string.Empty, GetStringType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(44208), string.Empty, Tuple), new ReflectionMemberDefinition(ResourceCipher.ReadString(44226), ResourceCipher.ReadString(44246), GetBytesType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(44280), string.Empty, GetBytesType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(44308), string.Empty, GetBytesType()), new ReflectionMemberDefinition(ResourceCipher.ReadString(44348), string.Empty, GetStringType())});
            ((PythonClassDefinition)GetStrType()).SetMethodsSource(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(GetStrMethods));
        }
        /// <summary>
        /// The merge of globalTypes and memberTypes made at the end of Initialize; not null once
        /// construction ends.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinitionCollection GetTypeDefinitions() {
            return typeDefinitions;
        }
        /// <summary>
        /// Private and called once, from Initialize. Every Set accessor below follows the same
        /// pattern, each called once from a Create method.
        /// </summary>
        private void SetTypeDefinitions(QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinitionCollection value) {
            typeDefinitions = value;
        }
        /// <summary>
        /// Twelve CreateSpecialMethod cases return strType directly, and method lists name it for
        /// many entries. Its own list is filtered against stringType and objectType.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition GetStrType() {
            return strType;
        }
        private void SetStrType(QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition value) {
            strType = value;
        }
        /// <summary>
        /// dictType's list reuses many names from GetBytesMethods and GetIntMethods, with dictType
        /// as return type.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition GetDictType() {
            return dictType;
        }
        private void SetDictType(QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition value) {
            dictType = value;
        }
        /// <summary>
        /// Return type of the ReadString(12298) case and of many hand-written entries in
        /// GetIntMethods.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition GetIntType() {
            return intType;
        }
        private void SetIntType(QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition value) {
            intType = value;
        }
        /// <summary>
        /// floatType's own list has only two hand-written entries before the generated ones.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition GetFloatType() {
            return floatType;
        }
        private void SetFloatType(QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition value) {
            floatType = value;
        }
        /// <summary>
        /// Return type of the ReadString(14466) case and of one field on objectType.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition GetBoolType() {
            return boolType;
        }
        private void SetBoolType(QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition value) {
            boolType = value;
        }
        /// <summary>
        /// Returns a definition with no base, methods or fields attached in this class, outside
        /// both globalTypes and typeDefinitions.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition GetClassType() {
            return classType;
        }
        private void SetClassType(QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition value) {
            classType = value;
        }
        /// <summary>
        /// The 70 definitions from CreateClassTypes; each is rootType or descends from it.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinitionCollection GetMemberTypes() {
            return memberTypes;
        }
        private void SetMemberTypes(QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinitionCollection value) {
            memberTypes = value;
        }
        /// <summary>
        /// listType's hand-written entries include one built with the six-argument form and flags
        /// true, false.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition GetListType() {
            return listType;
        }
        private void SetListType(QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition value) {
            listType = value;
        }
        /// <summary>
        /// setType's list repeats the names of moduleType's first nine entries, with setType where
        /// moduleType is the return type.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition GetSetType() {
            return setType;
        }
        private void SetSetType(QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition value) {
            setType = value;
        }
        /// <summary>
        /// Base of strType, so the methods present on stringType decide which names GetStrMethods
        /// still adds.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition GetStringType() {
            return stringType;
        }
        private void SetStringType(QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition value) {
            stringType = value;
        }
        /// <summary>
        /// Return type of two CreateSpecialMethod cases and of several entries in other lists.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition GetSequenceType() {
            return sequenceType;
        }
        private void SetSequenceType(QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition value) {
            sequenceType = value;
        }
        /// <summary>
        /// exceptionType's list requests ReadString(14198) and ReadString(14220), cases that return
        /// objectType.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition GetExceptionType() {
            return exceptionType;
        }
        private void SetExceptionType(QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition value) {
            exceptionType = value;
        }
        /// <summary>
        /// None is a property rather than a Get method, like Tuple; its setter is private and used
        /// once in CreateBuiltinTypes.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition None {
            get {
                return noneType;
            }
            // Called only from CreateBuiltinTypes.
            private set {
                noneType = value;
            }
        }
        /// <summary>
        /// Every built-in except classType, None and strType names this as base, and so does
        /// rootType.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition GetObjectType() {
            return objectType;
        }
        private void SetObjectType(QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition value) {
            objectType = value;
        }
        /// <summary>
        /// Lists objectType first and strType last; Initialize places these 16 before the member
        /// types.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinitionCollection GetGlobalTypes() {
            return globalTypes;
        }
        private void SetGlobalTypes(QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinitionCollection value) {
            globalTypes = value;
        }
        /// <summary>
        /// functionType's list holds two hand-written entries with the same name and second string
        /// but different parameters.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition GetFunctionType() {
            return functionType;
        }
        private void SetFunctionType(QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition value) {
            functionType = value;
        }
        /// <summary>
        /// moduleType's names list is setType's plus four more names.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition GetModuleType() {
            return moduleType;
        }
        private void SetModuleType(QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition value) {
            moduleType = value;
        }
        /// <summary>
        /// bytesType has the largest hand-written list, 50 entries, and is the return or field type
        /// in many other places.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition GetBytesType() {
            return bytesType;
        }
        private void SetBytesType(QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition value) {
            bytesType = value;
        }
        /// <summary>
        /// Exposed as a property; field and return types read it directly, so it must be assigned
        /// before CreateClassTypes runs.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition Tuple {
            get {
                return tupleType;
            }
            // Called only from CreateBuiltinTypes.
            private set {
                tupleType = value;
            }
        }
        /// <summary>
        /// dictionaryType is distinct from dictType; it is the type of the first field on
        /// objectType.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition GetDictionaryType() {
            return dictionaryType;
        }
        private void SetDictionaryType(QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition value) {
            dictionaryType = value;
        }
        /// <summary>
        /// Runs when objectType's Lazy source is first read. One hand-written entry, returning
        /// objectType, comes before whatever CreateMethodsNotInBaseTypes yields for 24 names.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetObjectMethods() {
            // Union yields the array first, then the generated list, skipping any item the default
            // comparer finds equal to one already yielded. The result is a deferred query: each
            // enumeration runs the Union again over the same already-built objects.
            return new ReflectionFunctionDefinition[] {
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(676), ResourceCipher.ReadString(44386), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter})
            }.Union(CreateMethodsNotInBaseTypes(GetObjectType(), new string[] {ResourceCipher.ReadString(43130), ResourceCipher.ReadString(12568), ResourceCipher.ReadString(12594), ResourceCipher.ReadString(43314), ResourceCipher.ReadString(12376), ResourceCipher.ReadString(12320), ResourceCipher.ReadString(12424), ResourceCipher.ReadString(12506), ResourceCipher.ReadString(14384), ResourceCipher.ReadString(12408), ResourceCipher.ReadString(12440), ResourceCipher.ReadString(676), ResourceCipher.ReadString(12700), ResourceCipher.ReadString(12360), ResourceCipher.ReadString(12344), ResourceCipher.ReadString(12392), ResourceCipher.ReadString(12224), ResourceCipher.ReadString(14412), ResourceCipher.ReadString(14436), ResourceCipher.ReadString(12260), ResourceCipher.ReadString(12542), ResourceCipher.ReadString(14492), ResourceCipher.ReadString(12280), ResourceCipher.ReadString(14516)}));
        }
        /// <summary>
        /// stringType's list: eight hand-written entries, two sharing the name ReadString(676) with
        /// different parameters, followed by generated ones.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetStringMethods() {
            // Two entries contain a nameless Separator parameter between optional ones, and the
            // entry read at 45560 uses the six-argument form with flags true, false. Names already
            // on objectType, stringType's base, are skipped by CreateMethodsNotInBaseTypes.
            return new ReflectionFunctionDefinition[] {
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(676), ResourceCipher.ReadString(44454), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1580), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(676), ResourceCipher.ReadString(44626), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1580), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(44720), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(44732), ResourceCipher.ReadString(44768), Tuple, new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(44994), ResourceCipher.ReadString(45016), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(45204), ResourceCipher.ReadString(45228), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(45448), ResourceCipher.ReadString(45470), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(45560), ResourceCipher.ReadString(45584), true, false, GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(42454), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(45706), ParameterDefinitionKind.Optional), new ParameterDefinition(null, ParameterDefinitionKind.Separator), new ParameterDefinition(ResourceCipher.ReadString(45728), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(45744), ResourceCipher.ReadString(45764), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(45866), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(45706), ParameterDefinitionKind.Optional), new ParameterDefinition(null, ParameterDefinitionKind.Separator), new ParameterDefinition(ResourceCipher.ReadString(45728), ParameterDefinitionKind.Optional)})
            }.Union(CreateMethodsNotInBaseTypes(GetStringType(), new string[] {ResourceCipher.ReadString(13982), ResourceCipher.ReadString(13040), ResourceCipher.ReadString(13280), ResourceCipher.ReadString(12460), ResourceCipher.ReadString(14178), ResourceCipher.ReadString(43130), ResourceCipher.ReadString(12568), ResourceCipher.ReadString(12594), ResourceCipher.ReadString(13190), ResourceCipher.ReadString(43314), ResourceCipher.ReadString(12376), ResourceCipher.ReadString(14068), ResourceCipher.ReadString(14156), ResourceCipher.ReadString(13144), ResourceCipher.ReadString(12320), ResourceCipher.ReadString(12424), ResourceCipher.ReadString(12506), ResourceCipher.ReadString(14352), ResourceCipher.ReadString(12408), ResourceCipher.ReadString(12440), ResourceCipher.ReadString(14090), ResourceCipher.ReadString(676), ResourceCipher.ReadString(14050), ResourceCipher.ReadString(14000), ResourceCipher.ReadString(12360), ResourceCipher.ReadString(13232), ResourceCipher.ReadString(12344), ResourceCipher.ReadString(13094), ResourceCipher.ReadString(13172), ResourceCipher.ReadString(13076), ResourceCipher.ReadString(12392), ResourceCipher.ReadString(13946), ResourceCipher.ReadString(12224), ResourceCipher.ReadString(13316), ResourceCipher.ReadString(13964), ResourceCipher.ReadString(13214), ResourceCipher.ReadString(13332), ResourceCipher.ReadString(13594), ResourceCipher.ReadString(13496), ResourceCipher.ReadString(14412), ResourceCipher.ReadString(14436), ResourceCipher.ReadString(12260), ResourceCipher.ReadString(13446), ResourceCipher.ReadString(13542), ResourceCipher.ReadString(13392), ResourceCipher.ReadString(13476), ResourceCipher.ReadString(13372), ResourceCipher.ReadString(13634), ResourceCipher.ReadString(14112), ResourceCipher.ReadString(13522), ResourceCipher.ReadString(13568), ResourceCipher.ReadString(13256), ResourceCipher.ReadString(13352), ResourceCipher.ReadString(13418), ResourceCipher.ReadString(13614), ResourceCipher.ReadString(12542), ResourceCipher.ReadString(14492), ResourceCipher.ReadString(12280), ResourceCipher.ReadString(13058), ResourceCipher.ReadString(14516), ResourceCipher.ReadString(13118), ResourceCipher.ReadString(14134), ResourceCipher.ReadString(13298)}));
        }
        /// <summary>
        /// listType's list: six hand-written entries, then generated ones for names objectType does
        /// not already have.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetListMethods() {
            // Names such as ReadString(13040) reach ownerType cases in CreateSpecialMethod, so
            // they come back with listType as return type.
            return new ReflectionFunctionDefinition[] {
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(676), ResourceCipher.ReadString(45882), GetListType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1580), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(44732), ResourceCipher.ReadString(45980), Tuple, new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(45448), ResourceCipher.ReadString(45470), GetListType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(46202), ResourceCipher.ReadString(46220), true, false, GetListType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(6304), ResourceCipher.ReadString(46330), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(46484), ResourceCipher.ReadString(46508), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter})
            }.Union(CreateMethodsNotInBaseTypes(GetListType(), new string[] {ResourceCipher.ReadString(13982), ResourceCipher.ReadString(13040), ResourceCipher.ReadString(12460), ResourceCipher.ReadString(43130), ResourceCipher.ReadString(12568), ResourceCipher.ReadString(12594), ResourceCipher.ReadString(13190), ResourceCipher.ReadString(43314), ResourceCipher.ReadString(12376), ResourceCipher.ReadString(14068), ResourceCipher.ReadString(13144), ResourceCipher.ReadString(12320), ResourceCipher.ReadString(12424), ResourceCipher.ReadString(12506), ResourceCipher.ReadString(14352), ResourceCipher.ReadString(12408), ResourceCipher.ReadString(12440), ResourceCipher.ReadString(676), ResourceCipher.ReadString(14050), ResourceCipher.ReadString(12360), ResourceCipher.ReadString(12344), ResourceCipher.ReadString(13094), ResourceCipher.ReadString(13172), ResourceCipher.ReadString(13076), ResourceCipher.ReadString(12392), ResourceCipher.ReadString(13946), ResourceCipher.ReadString(12224), ResourceCipher.ReadString(13964), ResourceCipher.ReadString(13214), ResourceCipher.ReadString(13332), ResourceCipher.ReadString(13496), ResourceCipher.ReadString(14412), ResourceCipher.ReadString(14436), ResourceCipher.ReadString(12260), ResourceCipher.ReadString(13446), ResourceCipher.ReadString(13392), ResourceCipher.ReadString(13476), ResourceCipher.ReadString(13372), ResourceCipher.ReadString(14112), ResourceCipher.ReadString(13522), ResourceCipher.ReadString(13352), ResourceCipher.ReadString(13418), ResourceCipher.ReadString(12542), ResourceCipher.ReadString(14492), ResourceCipher.ReadString(12280), ResourceCipher.ReadString(13058), ResourceCipher.ReadString(14516), ResourceCipher.ReadString(13118), ResourceCipher.ReadString(14134)}));
        }
        /// <summary>
        /// floatType: two hand-written entries, then generated ones.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetFloatMethods() {
            // The ReadString(676) entry takes two optional parameters named like floatType's two
            // fields, ReadString(43788) and ReadString(43610).
            return new ReflectionFunctionDefinition[] {
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(676), ResourceCipher.ReadString(46682), GetFloatType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(43788), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(43610), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(45448), ResourceCipher.ReadString(45470), GetFloatType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter})
            }.Union(CreateMethodsNotInBaseTypes(GetFloatType(), new string[] {ResourceCipher.ReadString(13982), ResourceCipher.ReadString(13040), ResourceCipher.ReadString(12460), ResourceCipher.ReadString(43130), ResourceCipher.ReadString(12568), ResourceCipher.ReadString(12594), ResourceCipher.ReadString(13190), ResourceCipher.ReadString(43314), ResourceCipher.ReadString(12376), ResourceCipher.ReadString(14068), ResourceCipher.ReadString(13144), ResourceCipher.ReadString(12320), ResourceCipher.ReadString(12424), ResourceCipher.ReadString(12506), ResourceCipher.ReadString(14352), ResourceCipher.ReadString(12408), ResourceCipher.ReadString(12440), ResourceCipher.ReadString(676), ResourceCipher.ReadString(14050), ResourceCipher.ReadString(12360), ResourceCipher.ReadString(12344), ResourceCipher.ReadString(13094), ResourceCipher.ReadString(13172), ResourceCipher.ReadString(13076), ResourceCipher.ReadString(12392), ResourceCipher.ReadString(13946), ResourceCipher.ReadString(12224), ResourceCipher.ReadString(13964), ResourceCipher.ReadString(13214), ResourceCipher.ReadString(13332), ResourceCipher.ReadString(13496), ResourceCipher.ReadString(14412), ResourceCipher.ReadString(14436), ResourceCipher.ReadString(12260), ResourceCipher.ReadString(13446), ResourceCipher.ReadString(13392), ResourceCipher.ReadString(13476), ResourceCipher.ReadString(13372), ResourceCipher.ReadString(13522), ResourceCipher.ReadString(13352), ResourceCipher.ReadString(13418), ResourceCipher.ReadString(12542), ResourceCipher.ReadString(14492), ResourceCipher.ReadString(12280), ResourceCipher.ReadString(13058), ResourceCipher.ReadString(14516), ResourceCipher.ReadString(13118)}));
        }
        /// <summary>
        /// sequenceType: thirteen hand-written entries. ReadString(48116) appears twice, once with
        /// three optional parameters and once with a Separator before two of them.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetSequenceMethods() {
            // Several entries return null. The names list asks for ReadString(696) and
            // ReadString(734), which CreateSpecialMethod answers with definitions returning
            // objectType.
            return new ReflectionFunctionDefinition[] {
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(676), ResourceCipher.ReadString(46892), GetSequenceType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1938), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47042), ResourceCipher.ReadString(47056), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1380), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47160), ResourceCipher.ReadString(47174), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1380), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(10514), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47386), ResourceCipher.ReadString(47402), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1380), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47490), ResourceCipher.ReadString(47504), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47542), ResourceCipher.ReadString(47554), GetSequenceType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47602), ResourceCipher.ReadString(47618), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1938), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47744), ResourceCipher.ReadString(47760), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(47160), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(1380), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47854), ResourceCipher.ReadString(47864), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(47160), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47964), ResourceCipher.ReadString(47980), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1380), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(10666), ResourceCipher.ReadString(48076), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(48116), ResourceCipher.ReadString(48128), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(3430), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(7916), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(10666), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(48116), ResourceCipher.ReadString(48178), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(null, ParameterDefinitionKind.Separator), new ParameterDefinition(ResourceCipher.ReadString(7916), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(10666), ParameterDefinitionKind.Optional)})
            }.Union(CreateMethodsNotInBaseTypes(GetSequenceType(), new string[] {ResourceCipher.ReadString(13040), ResourceCipher.ReadString(43130), ResourceCipher.ReadString(696), ResourceCipher.ReadString(13012), ResourceCipher.ReadString(12568), ResourceCipher.ReadString(12912), ResourceCipher.ReadString(12594), ResourceCipher.ReadString(43314), ResourceCipher.ReadString(12376), ResourceCipher.ReadString(12320), ResourceCipher.ReadString(12424), ResourceCipher.ReadString(12506), ResourceCipher.ReadString(734), ResourceCipher.ReadString(12408), ResourceCipher.ReadString(12440), ResourceCipher.ReadString(13652), ResourceCipher.ReadString(13692), ResourceCipher.ReadString(676), ResourceCipher.ReadString(12964), ResourceCipher.ReadString(12360), ResourceCipher.ReadString(12834), ResourceCipher.ReadString(12852), ResourceCipher.ReadString(12344), ResourceCipher.ReadString(13076), ResourceCipher.ReadString(12392), ResourceCipher.ReadString(12224), ResourceCipher.ReadString(14412), ResourceCipher.ReadString(14436), ResourceCipher.ReadString(12260), ResourceCipher.ReadString(12984), ResourceCipher.ReadString(13372), ResourceCipher.ReadString(12542), ResourceCipher.ReadString(12886), ResourceCipher.ReadString(14492), ResourceCipher.ReadString(12280), ResourceCipher.ReadString(14516)}));
        }
        /// <summary>
        /// Tuple: three hand-written entries. The last two repeat sequenceType's ReadString(47042)
        /// and ReadString(47160) entries with the same strings and parameters, built as new
        /// objects.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetTupleMethods() {
            // The names list is close to sequenceType's, but Tuple's base is objectType, so only
            // objectType's methods are checked.
            return new ReflectionFunctionDefinition[] {
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(676), ResourceCipher.ReadString(48308), Tuple, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1938), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47042), ResourceCipher.ReadString(47056), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1380), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47160), ResourceCipher.ReadString(47174), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1380), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(10514), ParameterDefinitionKind.Optional)})
            }.Union(CreateMethodsNotInBaseTypes(Tuple, new string[] {ResourceCipher.ReadString(13040), ResourceCipher.ReadString(43130), ResourceCipher.ReadString(696), ResourceCipher.ReadString(13012), ResourceCipher.ReadString(12568), ResourceCipher.ReadString(12594), ResourceCipher.ReadString(43314), ResourceCipher.ReadString(12376), ResourceCipher.ReadString(12320), ResourceCipher.ReadString(12424), ResourceCipher.ReadString(12506), ResourceCipher.ReadString(734), ResourceCipher.ReadString(14352), ResourceCipher.ReadString(12408), ResourceCipher.ReadString(12440), ResourceCipher.ReadString(676), ResourceCipher.ReadString(12964), ResourceCipher.ReadString(12360), ResourceCipher.ReadString(12834), ResourceCipher.ReadString(12852), ResourceCipher.ReadString(12344), ResourceCipher.ReadString(13076), ResourceCipher.ReadString(12392), ResourceCipher.ReadString(12224), ResourceCipher.ReadString(14412), ResourceCipher.ReadString(14436), ResourceCipher.ReadString(12260), ResourceCipher.ReadString(12984), ResourceCipher.ReadString(13372), ResourceCipher.ReadString(12542), ResourceCipher.ReadString(14492), ResourceCipher.ReadString(12280), ResourceCipher.ReadString(14516)}));
        }
        /// <summary>
        /// functionType: four hand-written entries; the two named ReadString(676) share second
        /// string ReadString(48460) and differ in parameters.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetFunctionMethods() {
            // Its last two entries reuse the ReadString(47042) and ReadString(47160) signatures
            // found in sequenceType and Tuple.
            return new ReflectionFunctionDefinition[] {
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(676), ResourceCipher.ReadString(48460), GetFunctionType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(10514), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(676), ResourceCipher.ReadString(48460), GetFunctionType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(10514), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(10526), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47042), ResourceCipher.ReadString(47056), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1380), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47160), ResourceCipher.ReadString(47174), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1380), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(10514), ParameterDefinitionKind.Optional)})
            }.Union(CreateMethodsNotInBaseTypes(GetFunctionType(), new string[] {ResourceCipher.ReadString(43130), ResourceCipher.ReadString(13012), ResourceCipher.ReadString(12568), ResourceCipher.ReadString(12594), ResourceCipher.ReadString(43314), ResourceCipher.ReadString(12376), ResourceCipher.ReadString(12320), ResourceCipher.ReadString(12424), ResourceCipher.ReadString(12506), ResourceCipher.ReadString(734), ResourceCipher.ReadString(12408), ResourceCipher.ReadString(12440), ResourceCipher.ReadString(676), ResourceCipher.ReadString(12964), ResourceCipher.ReadString(12360), ResourceCipher.ReadString(12834), ResourceCipher.ReadString(12852), ResourceCipher.ReadString(12344), ResourceCipher.ReadString(12392), ResourceCipher.ReadString(12224), ResourceCipher.ReadString(14412), ResourceCipher.ReadString(14436), ResourceCipher.ReadString(12260), ResourceCipher.ReadString(12984), ResourceCipher.ReadString(12542), ResourceCipher.ReadString(14492), ResourceCipher.ReadString(12280), ResourceCipher.ReadString(14516)}));
        }
        /// <summary>
        /// bytesType: 50 hand-written entries, then generated ones. Two entries named
        /// ReadString(49718) differ in return type, one bytesType and one intType.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetBytesMethods() {
            // The ReadString(54410) entry is the only form in this class built with flags false,
            // true rather than true, false; GetIntMethods and GetDictMethods carry the same entry.
            return new ReflectionFunctionDefinition[] {
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(676), ResourceCipher.ReadString(48516), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(2722), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(676), ResourceCipher.ReadString(48516), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(2722), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(8534), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(8554), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(48668), ResourceCipher.ReadString(48692), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(48874), ResourceCipher.ReadString(48894), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(49084), ResourceCipher.ReadString(49100), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49334), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(49348), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47042), ResourceCipher.ReadString(49368), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49568), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(9184), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(49578), ResourceCipher.ReadString(49594), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(8534), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(8554), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(49718), ResourceCipher.ReadString(49734), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(8534), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(8554), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(49718), ResourceCipher.ReadString(49818), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(8534), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(8554), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(49938), ResourceCipher.ReadString(49958), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(50124), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(9184), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(50140), ResourceCipher.ReadString(50164), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(50456), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(50474), ResourceCipher.ReadString(50486), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49568), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(9184), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(5448), ResourceCipher.ReadString(50624), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, ParameterDefinition.TupleParameter, ParameterDefinition.DictionaryParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(50704), ResourceCipher.ReadString(50624), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(50728), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47160), ResourceCipher.ReadString(50486), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49568), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(9184), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(50746), ResourceCipher.ReadString(50764), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(50996), ResourceCipher.ReadString(51014), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(51242), ResourceCipher.ReadString(51264), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(51508), ResourceCipher.ReadString(51526), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(51746), ResourceCipher.ReadString(51774), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(51982), ResourceCipher.ReadString(52000), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(52250), ResourceCipher.ReadString(52272), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(52518), ResourceCipher.ReadString(52544), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(52744), ResourceCipher.ReadString(52762), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(53004), ResourceCipher.ReadString(53022), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(53230), ResourceCipher.ReadString(53248), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(53498), ResourceCipher.ReadString(53510), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1938), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(53794), ResourceCipher.ReadString(53808), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49334), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(49348), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(54076), ResourceCipher.ReadString(54090), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(54256), ResourceCipher.ReadString(54272), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(54396), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(54410), ResourceCipher.ReadString(54432), false, true, GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1580), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(3610), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(8978), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(54490), ResourceCipher.ReadString(54512), Tuple, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(9174), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(54854), ResourceCipher.ReadString(54882), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(55130), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(55146), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(55152), ResourceCipher.ReadString(55180), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(50124), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(55146), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(55484), ResourceCipher.ReadString(55502), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(55678), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(55688), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(47042), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(55698), ResourceCipher.ReadString(55712), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49568), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(9184), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(55852), ResourceCipher.ReadString(55712), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49568), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(9184), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(55868), ResourceCipher.ReadString(55882), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49334), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(49348), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(56152), ResourceCipher.ReadString(56176), Tuple, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(9174), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(56516), ResourceCipher.ReadString(56532), GetSequenceType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(9174), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(56692), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(56712), ResourceCipher.ReadString(56728), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(54396), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(56854), ResourceCipher.ReadString(56532), GetSequenceType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(9174), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(56692), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(56868), ResourceCipher.ReadString(56892), GetSequenceType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(57036), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(57056), ResourceCipher.ReadString(57080), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(55130), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(9184), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(57250), ResourceCipher.ReadString(57264), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(54396), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(57414), ResourceCipher.ReadString(57434), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(57622), ResourceCipher.ReadString(57636), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(57902), ResourceCipher.ReadString(57924), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(7624), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(58096), ResourceCipher.ReadString(58110), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(58276), ResourceCipher.ReadString(58290), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49334), ParameterDefinitionKind.Required)})
            }.Union(CreateMethodsNotInBaseTypes(GetBytesType(), new string[] {ResourceCipher.ReadString(13040), ResourceCipher.ReadString(43130), ResourceCipher.ReadString(13012), ResourceCipher.ReadString(12568), ResourceCipher.ReadString(12594), ResourceCipher.ReadString(43314), ResourceCipher.ReadString(12376), ResourceCipher.ReadString(12320), ResourceCipher.ReadString(12424), ResourceCipher.ReadString(12506), ResourceCipher.ReadString(734), ResourceCipher.ReadString(14352), ResourceCipher.ReadString(12408), ResourceCipher.ReadString(12440), ResourceCipher.ReadString(676), ResourceCipher.ReadString(12964), ResourceCipher.ReadString(12360), ResourceCipher.ReadString(12834), ResourceCipher.ReadString(12852), ResourceCipher.ReadString(12344), ResourceCipher.ReadString(13172), ResourceCipher.ReadString(13076), ResourceCipher.ReadString(12392), ResourceCipher.ReadString(12224), ResourceCipher.ReadString(14412), ResourceCipher.ReadString(14436), ResourceCipher.ReadString(12260), ResourceCipher.ReadString(13476), ResourceCipher.ReadString(13372), ResourceCipher.ReadString(12542), ResourceCipher.ReadString(14492), ResourceCipher.ReadString(12280), ResourceCipher.ReadString(14516)}));
        }
        /// <summary>
        /// intType: 42 hand-written entries, many repeating the names, second strings and
        /// parameters of GetBytesMethods with intType where bytes has bytesType.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetIntMethods() {
            // The ReadString(54854) and ReadString(55152) entries keep the bytes parameters but
            // use their own second strings, ReadString(58994) and ReadString(59260).
            return new ReflectionFunctionDefinition[] {
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(676), ResourceCipher.ReadString(58452), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(3732), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(8534), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(8554), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(48668), ResourceCipher.ReadString(48692), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(49084), ResourceCipher.ReadString(49100), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49334), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(49348), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47042), ResourceCipher.ReadString(49368), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49568), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(9184), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(49578), ResourceCipher.ReadString(49594), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(8534), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(8554), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(49938), ResourceCipher.ReadString(49958), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(50124), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(9184), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(50140), ResourceCipher.ReadString(50164), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(50456), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(50474), ResourceCipher.ReadString(50486), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49568), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(9184), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(46202), ResourceCipher.ReadString(58648), true, false, GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(58770), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(6304), ResourceCipher.ReadString(58786), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(9174), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(58964), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47160), ResourceCipher.ReadString(50486), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49568), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(9184), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(50746), ResourceCipher.ReadString(50764), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(50996), ResourceCipher.ReadString(51014), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(51508), ResourceCipher.ReadString(51526), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(51982), ResourceCipher.ReadString(52000), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(52744), ResourceCipher.ReadString(52762), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(53004), ResourceCipher.ReadString(53022), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(53230), ResourceCipher.ReadString(53248), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(53498), ResourceCipher.ReadString(53510), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1938), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(53794), ResourceCipher.ReadString(53808), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49334), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(49348), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(54076), ResourceCipher.ReadString(54090), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(54256), ResourceCipher.ReadString(54272), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(54396), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(54410), ResourceCipher.ReadString(54432), false, true, GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1580), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(3610), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(8978), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(54490), ResourceCipher.ReadString(54512), Tuple, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(9174), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(54854), ResourceCipher.ReadString(58994), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(55130), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(55146), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(55152), ResourceCipher.ReadString(59260), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(50124), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(55146), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(55484), ResourceCipher.ReadString(55502), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(55678), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(55688), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(47042), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(55698), ResourceCipher.ReadString(55712), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49568), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(9184), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(55852), ResourceCipher.ReadString(55712), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49568), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(9184), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(55868), ResourceCipher.ReadString(55882), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49334), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(49348), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(56152), ResourceCipher.ReadString(56176), Tuple, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(9174), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(56516), ResourceCipher.ReadString(56532), GetSequenceType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(9174), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(56692), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(56712), ResourceCipher.ReadString(56728), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(54396), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(56854), ResourceCipher.ReadString(56532), GetSequenceType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(9174), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(56692), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(56868), ResourceCipher.ReadString(56892), GetSequenceType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(57036), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(57056), ResourceCipher.ReadString(57080), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(55130), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(9184), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(57250), ResourceCipher.ReadString(57264), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(54396), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(57414), ResourceCipher.ReadString(57434), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(57622), ResourceCipher.ReadString(57636), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(57902), ResourceCipher.ReadString(57924), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(7624), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(58096), ResourceCipher.ReadString(58110), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(58276), ResourceCipher.ReadString(58290), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49334), ParameterDefinitionKind.Required)})
            }.Union(CreateMethodsNotInBaseTypes(GetIntType(), new string[] {ResourceCipher.ReadString(13040), ResourceCipher.ReadString(43130), ResourceCipher.ReadString(13012), ResourceCipher.ReadString(12568), ResourceCipher.ReadString(12594), ResourceCipher.ReadString(43314), ResourceCipher.ReadString(12376), ResourceCipher.ReadString(12320), ResourceCipher.ReadString(12424), ResourceCipher.ReadString(12506), ResourceCipher.ReadString(734), ResourceCipher.ReadString(14352), ResourceCipher.ReadString(12408), ResourceCipher.ReadString(12440), ResourceCipher.ReadString(676), ResourceCipher.ReadString(12964), ResourceCipher.ReadString(12360), ResourceCipher.ReadString(12834), ResourceCipher.ReadString(12852), ResourceCipher.ReadString(12344), ResourceCipher.ReadString(13076), ResourceCipher.ReadString(12392), ResourceCipher.ReadString(12224), ResourceCipher.ReadString(14412), ResourceCipher.ReadString(14436), ResourceCipher.ReadString(12260), ResourceCipher.ReadString(13372), ResourceCipher.ReadString(12542), ResourceCipher.ReadString(14492), ResourceCipher.ReadString(12280), ResourceCipher.ReadString(14516)}));
        }
        /// <summary>
        /// dictType: 51 hand-written entries. They mix sequenceType-style entries, from
        /// ReadString(47386) to ReadString(48116), with bytes- and int-style ones that return
        /// dictType.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetDictMethods() {
            // The ReadString(54854) and ReadString(55152) entries use their own second strings,
            // ReadString(59780) and ReadString(60054).
            return new ReflectionFunctionDefinition[] {
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(676), ResourceCipher.ReadString(59582), GetDictType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(3732), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(8534), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(8554), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47386), ResourceCipher.ReadString(47402), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1380), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47490), ResourceCipher.ReadString(47504), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47542), ResourceCipher.ReadString(47554), GetDictType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47602), ResourceCipher.ReadString(47618), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1938), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47744), ResourceCipher.ReadString(47760), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(47160), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(1380), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47854), ResourceCipher.ReadString(47864), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(47160), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47964), ResourceCipher.ReadString(47980), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1380), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(10666), ResourceCipher.ReadString(48076), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(48116), ResourceCipher.ReadString(48128), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(3430), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(7916), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(10666), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(48668), ResourceCipher.ReadString(48692), GetDictType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(49084), ResourceCipher.ReadString(49100), GetDictType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49334), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(49348), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47042), ResourceCipher.ReadString(49368), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49568), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(9184), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(49578), ResourceCipher.ReadString(49594), GetDictType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(8534), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(8554), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(49938), ResourceCipher.ReadString(49958), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(50124), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(9184), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(50140), ResourceCipher.ReadString(50164), GetDictType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(50456), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(50474), ResourceCipher.ReadString(50486), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49568), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(9184), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(46202), ResourceCipher.ReadString(58648), true, false, GetDictType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(58770), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(6304), ResourceCipher.ReadString(58786), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(9174), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(58964), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47160), ResourceCipher.ReadString(50486), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49568), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(9184), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(50746), ResourceCipher.ReadString(50764), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(50996), ResourceCipher.ReadString(51014), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(51508), ResourceCipher.ReadString(51526), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(51982), ResourceCipher.ReadString(52000), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(52744), ResourceCipher.ReadString(52762), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(53004), ResourceCipher.ReadString(53022), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(53230), ResourceCipher.ReadString(53248), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(53498), ResourceCipher.ReadString(53510), GetDictType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1938), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(53794), ResourceCipher.ReadString(53808), GetDictType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49334), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(49348), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(54076), ResourceCipher.ReadString(54090), GetDictType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(54256), ResourceCipher.ReadString(54272), GetDictType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(54396), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(54410), ResourceCipher.ReadString(54432), false, true, GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1580), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(3610), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(8978), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(54490), ResourceCipher.ReadString(54512), Tuple, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(9174), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(55484), ResourceCipher.ReadString(55502), GetDictType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(55678), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(55688), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(47042), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(55698), ResourceCipher.ReadString(55712), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49568), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(9184), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(55852), ResourceCipher.ReadString(55712), GetStringType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49568), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(9184), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(54854), ResourceCipher.ReadString(59780), GetDictType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(55130), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(55146), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(55152), ResourceCipher.ReadString(60054), GetDictType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(50124), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(55146), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(55868), ResourceCipher.ReadString(55882), GetDictType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49334), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(49348), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(56152), ResourceCipher.ReadString(56176), Tuple, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(9174), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(56516), ResourceCipher.ReadString(56532), GetSequenceType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(9174), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(56692), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(56712), ResourceCipher.ReadString(56728), GetDictType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(54396), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(56854), ResourceCipher.ReadString(56532), GetSequenceType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(9174), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(56692), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(56868), ResourceCipher.ReadString(56892), GetSequenceType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(57036), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(57056), ResourceCipher.ReadString(57080), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(55130), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(4708), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(9184), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(57250), ResourceCipher.ReadString(57264), GetDictType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(54396), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(57414), ResourceCipher.ReadString(57434), GetDictType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(57622), ResourceCipher.ReadString(57636), GetDictType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(57902), ResourceCipher.ReadString(57924), GetDictType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(7624), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(58096), ResourceCipher.ReadString(58110), GetDictType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(58276), ResourceCipher.ReadString(58290), GetDictType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(49334), ParameterDefinitionKind.Required)})
            }.Union(CreateMethodsNotInBaseTypes(GetDictType(), new string[] {ResourceCipher.ReadString(13040), ResourceCipher.ReadString(60384), ResourceCipher.ReadString(43130), ResourceCipher.ReadString(13012), ResourceCipher.ReadString(12568), ResourceCipher.ReadString(12912), ResourceCipher.ReadString(12594), ResourceCipher.ReadString(43314), ResourceCipher.ReadString(12376), ResourceCipher.ReadString(12320), ResourceCipher.ReadString(12424), ResourceCipher.ReadString(12506), ResourceCipher.ReadString(734), ResourceCipher.ReadString(12408), ResourceCipher.ReadString(12440), ResourceCipher.ReadString(13652), ResourceCipher.ReadString(13692), ResourceCipher.ReadString(676), ResourceCipher.ReadString(12964), ResourceCipher.ReadString(12360), ResourceCipher.ReadString(12834), ResourceCipher.ReadString(12852), ResourceCipher.ReadString(12344), ResourceCipher.ReadString(13076), ResourceCipher.ReadString(12392), ResourceCipher.ReadString(12224), ResourceCipher.ReadString(14412), ResourceCipher.ReadString(14436), ResourceCipher.ReadString(12260), ResourceCipher.ReadString(13372), ResourceCipher.ReadString(12542), ResourceCipher.ReadString(12886), ResourceCipher.ReadString(14492), ResourceCipher.ReadString(12280), ResourceCipher.ReadString(14516)}));
        }
        /// <summary>
        /// exceptionType: six hand-written entries; the first requires ReadString(2722), the index
        /// also used as objectType's name.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetExceptionMethods() {
            // Names ReadString(14198) and ReadString(14220) reach cases returning objectType, the
            // latter with three required parameters.
            return new ReflectionFunctionDefinition[] {
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(676), ResourceCipher.ReadString(60406), GetExceptionType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(2722), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(60530), ResourceCipher.ReadString(60542), GetExceptionType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(5448), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(60632), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(6304), ResourceCipher.ReadString(58786), GetBytesType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(9174), ParameterDefinitionKind.Optional), new ParameterDefinition(ResourceCipher.ReadString(58964), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(60646), ResourceCipher.ReadString(60664), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(60794), ResourceCipher.ReadString(60812), GetIntType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(60908), ResourceCipher.ReadString(60924), GetSequenceType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter})
            }.Union(CreateMethodsNotInBaseTypes(GetExceptionType(), new string[] {ResourceCipher.ReadString(43130), ResourceCipher.ReadString(12568), ResourceCipher.ReadString(12912), ResourceCipher.ReadString(12594), ResourceCipher.ReadString(43314), ResourceCipher.ReadString(14198), ResourceCipher.ReadString(12376), ResourceCipher.ReadString(14220), ResourceCipher.ReadString(12320), ResourceCipher.ReadString(12424), ResourceCipher.ReadString(12506), ResourceCipher.ReadString(734), ResourceCipher.ReadString(12408), ResourceCipher.ReadString(12440), ResourceCipher.ReadString(676), ResourceCipher.ReadString(12360), ResourceCipher.ReadString(12834), ResourceCipher.ReadString(12852), ResourceCipher.ReadString(12344), ResourceCipher.ReadString(12392), ResourceCipher.ReadString(12224), ResourceCipher.ReadString(14412), ResourceCipher.ReadString(14436), ResourceCipher.ReadString(12260), ResourceCipher.ReadString(12542), ResourceCipher.ReadString(12886), ResourceCipher.ReadString(14492), ResourceCipher.ReadString(12280), ResourceCipher.ReadString(14516)}));
        }
        /// <summary>
        /// moduleType: eighteen hand-written entries, several with null return type.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetModuleMethods() {
            // Its names list equals setType's plus ReadString(13888), ReadString(13928),
            // ReadString(13672) and ReadString(13908). All four are ownerType cases, so they
            // return moduleType.
            return new ReflectionFunctionDefinition[] {
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(676), ResourceCipher.ReadString(61032), GetModuleType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1938), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47542), ResourceCipher.ReadString(47554), GetModuleType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(61180), ResourceCipher.ReadString(61204), GetModuleType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(61346), ResourceCipher.ReadString(61374), GetModuleType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(61506), ResourceCipher.ReadString(61530), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(61658), ResourceCipher.ReadString(61678), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(61786), ResourceCipher.ReadString(61810), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(61918), ResourceCipher.ReadString(61962), GetModuleType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(62108), ResourceCipher.ReadString(62122), GetModuleType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(62244), ResourceCipher.ReadString(62254), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(62318), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47490), ResourceCipher.ReadString(62330), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(62400), ResourceCipher.ReadString(62438), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(62542), ResourceCipher.ReadString(62560), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(62318), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(62668), ResourceCipher.ReadString(62710), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47854), ResourceCipher.ReadString(62844), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47964), ResourceCipher.ReadString(62952), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(62318), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(63026), ResourceCipher.ReadString(63084), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(63238), ResourceCipher.ReadString(63254), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)})
            }.Union(CreateMethodsNotInBaseTypes(GetModuleType(), new string[] {ResourceCipher.ReadString(13280), ResourceCipher.ReadString(43130), ResourceCipher.ReadString(696), ResourceCipher.ReadString(13012), ResourceCipher.ReadString(12568), ResourceCipher.ReadString(12594), ResourceCipher.ReadString(43314), ResourceCipher.ReadString(12376), ResourceCipher.ReadString(12320), ResourceCipher.ReadString(12424), ResourceCipher.ReadString(12506), ResourceCipher.ReadString(12408), ResourceCipher.ReadString(12440), ResourceCipher.ReadString(13888), ResourceCipher.ReadString(676), ResourceCipher.ReadString(13928), ResourceCipher.ReadString(13672), ResourceCipher.ReadString(12964), ResourceCipher.ReadString(13908), ResourceCipher.ReadString(12360), ResourceCipher.ReadString(12834), ResourceCipher.ReadString(12852), ResourceCipher.ReadString(12344), ResourceCipher.ReadString(12392), ResourceCipher.ReadString(12224), ResourceCipher.ReadString(13316), ResourceCipher.ReadString(13594), ResourceCipher.ReadString(14412), ResourceCipher.ReadString(14436), ResourceCipher.ReadString(12260), ResourceCipher.ReadString(13634), ResourceCipher.ReadString(13352), ResourceCipher.ReadString(13614), ResourceCipher.ReadString(12542), ResourceCipher.ReadString(14492), ResourceCipher.ReadString(12280), ResourceCipher.ReadString(13058), ResourceCipher.ReadString(14516), ResourceCipher.ReadString(13298)}));
        }
        /// <summary>
        /// setType: nine hand-written entries matching moduleType's first nine in names and
        /// parameters. setType takes the place of moduleType as return type, and the first entry's
        /// second string is ReadString(63354).
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetSetMethods() {
            // Entries returning strType keep strType, as in moduleType's list.
            return new ReflectionFunctionDefinition[] {
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(676), ResourceCipher.ReadString(63354), GetSetType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1938), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47542), ResourceCipher.ReadString(47554), GetSetType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(61180), ResourceCipher.ReadString(61204), GetSetType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(61346), ResourceCipher.ReadString(61374), GetSetType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(61506), ResourceCipher.ReadString(61530), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(61658), ResourceCipher.ReadString(61678), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(61786), ResourceCipher.ReadString(61810), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(61918), ResourceCipher.ReadString(61962), GetSetType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(62108), ResourceCipher.ReadString(62122), GetSetType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Required)})
            }.Union(CreateMethodsNotInBaseTypes(GetSetType(), new string[] {ResourceCipher.ReadString(13280), ResourceCipher.ReadString(43130), ResourceCipher.ReadString(696), ResourceCipher.ReadString(13012), ResourceCipher.ReadString(12568), ResourceCipher.ReadString(12594), ResourceCipher.ReadString(43314), ResourceCipher.ReadString(12376), ResourceCipher.ReadString(12320), ResourceCipher.ReadString(12424), ResourceCipher.ReadString(12506), ResourceCipher.ReadString(12408), ResourceCipher.ReadString(12440), ResourceCipher.ReadString(676), ResourceCipher.ReadString(12964), ResourceCipher.ReadString(12360), ResourceCipher.ReadString(12834), ResourceCipher.ReadString(12852), ResourceCipher.ReadString(12344), ResourceCipher.ReadString(12392), ResourceCipher.ReadString(12224), ResourceCipher.ReadString(13316), ResourceCipher.ReadString(13594), ResourceCipher.ReadString(14412), ResourceCipher.ReadString(14436), ResourceCipher.ReadString(12260), ResourceCipher.ReadString(13634), ResourceCipher.ReadString(13352), ResourceCipher.ReadString(13614), ResourceCipher.ReadString(12542), ResourceCipher.ReadString(14492), ResourceCipher.ReadString(12280), ResourceCipher.ReadString(13058), ResourceCipher.ReadString(14516), ResourceCipher.ReadString(13298)}));
        }
        /// <summary>
        /// boolType: twenty hand-written entries. Two are named ReadString(676) and end with
        /// DictionaryParameter, and the ReadString(63646) entry uses flags true, false.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetBoolMethods() {
            // Many entries return objectType; three share the parameter pair ReadString(7916)
            // required and ReadString(2254) optional.
            return new ReflectionFunctionDefinition[] {
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(676), ResourceCipher.ReadString(63514), GetBoolType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, ParameterDefinition.DictionaryParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(676), ResourceCipher.ReadString(63514), GetBoolType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(50728), ParameterDefinitionKind.Optional), ParameterDefinition.DictionaryParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47490), ResourceCipher.ReadString(63568), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47542), ResourceCipher.ReadString(47554), GetBoolType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(63646), ResourceCipher.ReadString(63666), true, false, GetBoolType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(10004), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(1380), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(63812), ResourceCipher.ReadString(63822), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(7916), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(2254), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(63972), ResourceCipher.ReadString(63990), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(7916), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(64092), ResourceCipher.ReadString(64106), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(64232), ResourceCipher.ReadString(64254), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(64378), ResourceCipher.ReadString(64398), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(64494), ResourceCipher.ReadString(64518), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(64618), ResourceCipher.ReadString(64630), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(47854), ResourceCipher.ReadString(64728), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(7916), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(2254), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(64902), ResourceCipher.ReadString(64920), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(65062), ResourceCipher.ReadString(65086), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(7916), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(2254), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(63238), ResourceCipher.ReadString(65324), null, new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(15426), ParameterDefinitionKind.Optional)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(65502), ResourceCipher.ReadString(65518), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(65620), ResourceCipher.ReadString(65642), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(65772), ResourceCipher.ReadString(65792), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(65882), ResourceCipher.ReadString(65906), GetObjectType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter})
            }.Union(CreateMethodsNotInBaseTypes(GetBoolType(), new string[] {ResourceCipher.ReadString(43130), ResourceCipher.ReadString(696), ResourceCipher.ReadString(13012), ResourceCipher.ReadString(12568), ResourceCipher.ReadString(12912), ResourceCipher.ReadString(12594), ResourceCipher.ReadString(43314), ResourceCipher.ReadString(12376), ResourceCipher.ReadString(12320), ResourceCipher.ReadString(12424), ResourceCipher.ReadString(12506), ResourceCipher.ReadString(734), ResourceCipher.ReadString(12408), ResourceCipher.ReadString(12440), ResourceCipher.ReadString(676), ResourceCipher.ReadString(12964), ResourceCipher.ReadString(12360), ResourceCipher.ReadString(12834), ResourceCipher.ReadString(12852), ResourceCipher.ReadString(12344), ResourceCipher.ReadString(12938), ResourceCipher.ReadString(12392), ResourceCipher.ReadString(12224), ResourceCipher.ReadString(14412), ResourceCipher.ReadString(14436), ResourceCipher.ReadString(12260), ResourceCipher.ReadString(12984), ResourceCipher.ReadString(12542), ResourceCipher.ReadString(12886), ResourceCipher.ReadString(14492), ResourceCipher.ReadString(12280), ResourceCipher.ReadString(14516)}));
        }
        /// <summary>
        /// dictionaryType: three hand-written entries. The second ReadString(676) entry requires
        /// ReadString(3980), ReadString(25620) and ReadString(42968), sharing its first two names
        /// with the ReadString(14466) case.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetDictionaryMethods() {
            // The names list includes all twelve of dictionaryType's field names and all four of
            // objectType's. Each reaches CreateSpecialMethod and yields a method only if its text
            // matches a case.
            return new ReflectionFunctionDefinition[] {
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(676), ResourceCipher.ReadString(66000), GetDictionaryType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(2722), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(676), ResourceCipher.ReadString(66062), GetDictionaryType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(3980), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(25620), ParameterDefinitionKind.Required), new ParameterDefinition(ResourceCipher.ReadString(42968), ParameterDefinitionKind.Required)}),
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(66116), ResourceCipher.ReadString(66126), GetSequenceType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter})
            }.Union(CreateMethodsNotInBaseTypes(GetDictionaryType(), new string[] {ResourceCipher.ReadString(43872), ResourceCipher.ReadString(43914), ResourceCipher.ReadString(43934), ResourceCipher.ReadString(44096), ResourceCipher.ReadString(12814), ResourceCipher.ReadString(43130), ResourceCipher.ReadString(12568), ResourceCipher.ReadString(43196), ResourceCipher.ReadString(44126), ResourceCipher.ReadString(12594), ResourceCipher.ReadString(43314), ResourceCipher.ReadString(12376), ResourceCipher.ReadString(44158), ResourceCipher.ReadString(12320), ResourceCipher.ReadString(12424), ResourceCipher.ReadString(12506), ResourceCipher.ReadString(12408), ResourceCipher.ReadString(12440), ResourceCipher.ReadString(676), ResourceCipher.ReadString(12738), ResourceCipher.ReadString(44180), ResourceCipher.ReadString(12360), ResourceCipher.ReadString(12344), ResourceCipher.ReadString(43398), ResourceCipher.ReadString(44208), ResourceCipher.ReadString(44226), ResourceCipher.ReadString(12392), ResourceCipher.ReadString(12224), ResourceCipher.ReadString(14466), ResourceCipher.ReadString(44280), ResourceCipher.ReadString(14412), ResourceCipher.ReadString(14436), ResourceCipher.ReadString(12260), ResourceCipher.ReadString(12542), ResourceCipher.ReadString(14492), ResourceCipher.ReadString(12280), ResourceCipher.ReadString(12776), ResourceCipher.ReadString(14552), ResourceCipher.ReadString(14516), ResourceCipher.ReadString(44308), ResourceCipher.ReadString(44348)}));
        }
        /// <summary>
        /// strType: one hand-written entry, then generated ones. Because strType's base is
        /// stringType, a name is skipped if stringType or objectType already lists it.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetStrMethods() {
            // The names list matches stringType's without ReadString(13094) and ReadString(13392).
            return new ReflectionFunctionDefinition[] {
                new ReflectionFunctionDefinition(ResourceCipher.ReadString(676), ResourceCipher.ReadString(66258), GetStrType(), new IParameterDefinition[] {ParameterDefinition.PlainParameter, new ParameterDefinition(ResourceCipher.ReadString(1580), ParameterDefinitionKind.Optional)})
            }.Union(CreateMethodsNotInBaseTypes(GetStrType(), new string[] {ResourceCipher.ReadString(13982), ResourceCipher.ReadString(13040), ResourceCipher.ReadString(13280), ResourceCipher.ReadString(12460), ResourceCipher.ReadString(14178), ResourceCipher.ReadString(43130), ResourceCipher.ReadString(12568), ResourceCipher.ReadString(12594), ResourceCipher.ReadString(13190), ResourceCipher.ReadString(43314), ResourceCipher.ReadString(12376), ResourceCipher.ReadString(14068), ResourceCipher.ReadString(14156), ResourceCipher.ReadString(13144), ResourceCipher.ReadString(12320), ResourceCipher.ReadString(12424), ResourceCipher.ReadString(12506), ResourceCipher.ReadString(14352), ResourceCipher.ReadString(12408), ResourceCipher.ReadString(12440), ResourceCipher.ReadString(14090), ResourceCipher.ReadString(676), ResourceCipher.ReadString(14050), ResourceCipher.ReadString(14000), ResourceCipher.ReadString(12360), ResourceCipher.ReadString(13232), ResourceCipher.ReadString(12344), ResourceCipher.ReadString(13172), ResourceCipher.ReadString(13076), ResourceCipher.ReadString(12392), ResourceCipher.ReadString(13946), ResourceCipher.ReadString(12224), ResourceCipher.ReadString(13316), ResourceCipher.ReadString(13964), ResourceCipher.ReadString(13214), ResourceCipher.ReadString(13332), ResourceCipher.ReadString(13594), ResourceCipher.ReadString(13496), ResourceCipher.ReadString(14412), ResourceCipher.ReadString(14436), ResourceCipher.ReadString(12260), ResourceCipher.ReadString(13446), ResourceCipher.ReadString(13542), ResourceCipher.ReadString(13476), ResourceCipher.ReadString(13372), ResourceCipher.ReadString(13634), ResourceCipher.ReadString(14112), ResourceCipher.ReadString(13522), ResourceCipher.ReadString(13568), ResourceCipher.ReadString(13256), ResourceCipher.ReadString(13352), ResourceCipher.ReadString(13418), ResourceCipher.ReadString(13614), ResourceCipher.ReadString(12542), ResourceCipher.ReadString(14492), ResourceCipher.ReadString(12280), ResourceCipher.ReadString(13058), ResourceCipher.ReadString(14516), ResourceCipher.ReadString(13118), ResourceCipher.ReadString(14134), ResourceCipher.ReadString(13298)}));
        }
	}
}

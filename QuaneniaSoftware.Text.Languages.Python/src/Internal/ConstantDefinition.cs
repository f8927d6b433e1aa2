/*
 * Defines the reflected definitions for Python built-ins (constants, fields and functions), each
 * attributed to the module reference returned by PythonBuiltins.GetBuiltinModuleReference.
 * BuiltinConstants creates the five built-in constants in its constructor. It exposes them both as
 * named properties and as one variable collection holding the same instances. Its setters are
 * private, so the set of constants is fixed once construction finishes.
 */
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.Text.Languages.Python.Reflection;

namespace QuaneniaSoftware.Internal
{
    /// <summary>
    /// A variable definition whose IsConstant is always true. Its type may be null, as the None,
    /// NotImplemented and Ellipsis constants built below show.
    /// </summary>
    internal class ConstantDefinition : ReflectedVariable, IReflectionDefinition
    {
        public ConstantDefinition(string name, ITypeDefinition typeDefinition)
        {
            VariableName = name;
            VariableType = typeDefinition;
            // Every constant is attributed to the built-in module rather than to whichever module
            // refers to it.
            ModuleReference = PythonBuiltins.GetBuiltinModuleReference();
        }

        public override bool IsConstant
        {
            get
            {
                return true;
            }

        }
    }
}

namespace QuaneniaSoftware.Internal
{
    /// <summary>
    /// Holds one instance each of the Python constants False, True, None, NotImplemented and
    /// Ellipsis.
    /// </summary>
    internal class BuiltinConstants
    {
        /// <summary>
        /// Contains the same five instances as the properties, in the order False, True, None,
        /// NotImplemented, Ellipsis.
        /// </summary>
        private IVariableDefinitionCollection variableDefinitions;

        private IVariableDefinition ellipsis;

        private IVariableDefinition falseConstant;

        private IVariableDefinition noneConstant;

        private IVariableDefinition notImplemented;

        private IVariableDefinition trueConstant;

        public BuiltinConstants()
        {
            // All five constants and the collection are built here, so they are ready as soon as
            // the constructor returns.
            Initialize();
        }

        private void Initialize()
        {
            False = new ConstantDefinition("False", PythonBuiltins.GetBuiltinTypes().GetBoolType());
            True = new ConstantDefinition("True", PythonBuiltins.GetBuiltinTypes().GetBoolType());
            // None, NotImplemented and Ellipsis get a null type; only the two booleans carry a
            // type definition, the bool type taken from the built-in types.
            None = new ConstantDefinition("None", null);
            NotImplemented = new ConstantDefinition("NotImplemented", null);
            Ellipsis = new ConstantDefinition("Ellipsis", null);
            // The collection wraps the very objects assigned to the properties, so an entry found
            // by enumerating it is reference-equal to the matching property value.
            SetVariableDefinitions(VariableDefinitionCollection.WrapOrEmpty(new IVariableDefinition[]
            {
                False,
                True,
                None,
                NotImplemented,
                Ellipsis
            }));
        }

        public IVariableDefinitionCollection GetVariableDefinitions()
        {
            return variableDefinitions;
        }

        private void SetVariableDefinitions(IVariableDefinitionCollection value)
        {
            variableDefinitions = value;
        }

        public IVariableDefinition Ellipsis
        {
            get
            {
                return ellipsis;
            }

            private set
            {
                ellipsis = value;
            }

        }

        public IVariableDefinition False
        {
            get
            {
                return falseConstant;
            }

            private set
            {
                falseConstant = value;
            }

        }

        public IVariableDefinition None
        {
            get
            {
                return noneConstant;
            }

            private set
            {
                noneConstant = value;
            }

        }

        public IVariableDefinition NotImplemented
        {
            get
            {
                return notImplemented;
            }

            private set
            {
                notImplemented = value;
            }

        }

        public IVariableDefinition True
        {
            get
            {
                return trueConstant;
            }

            private set
            {
                trueConstant = value;
            }

        }
    }
}

namespace QuaneniaSoftware.Internal
{
    /// <summary>
    /// Describes a built-in field by name, documentation text and type, attributed to the built-in
    /// module.
    /// </summary>
    internal class ReflectionMemberDefinition : ReflectedFieldDefinition, IReflectionDefinition
    {
        public ReflectionMemberDefinition(string name, string documentation, ITypeDefinition typeDefinition)
        {
            FieldName = name;
            DocumentationText = documentation;
            FieldType = typeDefinition;
            ModuleReference = PythonBuiltins.GetBuiltinModuleReference();
        }
    }
}

namespace QuaneniaSoftware.Internal
{
    internal class ReflectionFunctionDefinition : ReflectedFunctionDefinition, IReflectionDefinition
    {
        public ReflectionFunctionDefinition(string name, string documentation, ITypeDefinition returnType, params IParameterDefinition[] parameterDefs)
        {
            FunctionName = name;
            DocumentationText = documentation;
            ReturnTypeValue = returnType;
            // A null or empty parameter array leaves ParameterCollection as the base class has it,
            // so passing no parameters and passing an empty array give the same result.
            if (parameterDefs != null && parameterDefs.Length != 0)
                ParameterCollection = ParameterDefinitionCollection.Create(parameterDefs);
            ModuleReference = PythonBuiltins.GetBuiltinModuleReference();
        }

        /// <summary>
        /// Runs the basic constructor first and then sets the two flags; nothing here prevents both
        /// being true.
        /// </summary>
        public ReflectionFunctionDefinition(string name, string documentation, bool isClassMethod, bool isStaticMethod, ITypeDefinition returnType, params IParameterDefinition[] parameterDefs) : this(name, documentation, returnType, parameterDefs)
        {
            ClassMethodFlag = isClassMethod;
            StaticMethodFlag = isStaticMethod;
        }
    }
}

namespace QuaneniaSoftware.Internal
{
    using QuaneniaSoftware.Text.Languages.Python.Reflection;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Defines a Python class definition.
    /// </summary>
    internal class PythonClassDefinition : TypeDefinition, IReflectionDefinition
    {
        private Lazy<IEnumerable<ReflectionFunctionDefinition>> functions;

        /// <summary>
        /// Initializes a new instance of the <see cref="PythonClassDefinition"/> class.
        /// </summary>
        /// <param name="name">The class name.</param>
        /// <param name="parentModule">The optional base type.</param>
        /// <param name="description">The optional description.</param>
        public PythonClassDefinition(string name, ITypeDefinition parentModule, string description)
        {
            this.typeName = name;
            this.docstringText = description;
            this.moduleReference = PythonBuiltins.GetBuiltinModuleReference();
            // Without a base type, baseTypeCollection is never assigned here.
            if (parentModule != null)
                this.baseTypeCollection = TypeReferenceCollection.Create(new ITypeReference[] { parentModule });
        }

        /// <inheritdoc/>
        public override IFunctionDefinitionCollection Methods
        {
            get
            {
                // Methods are built only once, on the first read after a source is set; a source
                // set after that read is never used, because methodCollection is already non-null.
                if (this.methodCollection == null && this.functions != null)
                {
                    this.methodCollection = FunctionCollection.FromItems(this.functions.Value);
                    foreach (var item in (IEnumerable<IFunctionDefinition>)this.methodCollection)
                    {
                        // The direct cast throws if an item is not a ReflectionFunctionDefinition,
                        // so the null check only skips null entries.
                        var function = (ReflectionFunctionDefinition)item;
                        if (function != null)
                            function.OwnerType = this;
                    }
                }
                // The base getter returns the collection built above, or whatever it holds when no
                // source has been set.
                return base.Methods;
            }
        }

        /// <summary>
        /// Sets the field definitions of the class.
        /// </summary>
        /// <param name="fieldDefs">The field definitions.</param>
        public void SetFieldDefinitions(params ReflectionMemberDefinition[] fieldDefs)
        {
            // A null array leaves any earlier field definitions in place instead of clearing them.
            if (fieldDefs == null)
                return;

            this.fieldCollection = FieldDefinitionCollection.CreateFromItems(fieldDefs);
            // Null entries stay in the collection but get no owner.
            foreach (var item in fieldDefs)
                if (item != null)
                    item.OwnerType = this;
        }

        /// <summary>
        /// Sets the source of the methods.
        /// </summary>
        /// <param name="functions">The functions.</param>
        public void SetMethodsSource(Lazy<IEnumerable<ReflectionFunctionDefinition>> functions)
        {
            this.functions = functions;
        }
    }
}

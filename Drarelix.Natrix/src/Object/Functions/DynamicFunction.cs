/*
 * Represents a function defined by a statement list that also acts as the function and global
 * scope for code built into it. The constructor keeps the given globals, resource manager and id
 * factory by reference, so their state is shared with whoever passed them in. Body, static arrays,
 * dependencies and metadata start empty and belong to this instance.
 */
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Statements;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.ResourceManager;
using Drarelix.Natrix.ResourceManager.CodeResources;
using System;
using System.Collections.Generic;

namespace Drarelix.Natrix.Object.Functions
{
    public class DynamicFunction : Function, IFunctionScope, IGlobalScope
    {
        private List<IStatement> _body;
        private readonly List<IArrayBuffer> _staticArrays;

        public IList<ICodeResource> Dependencies { get; }
        public IList<IStatement> Body
        {
            get { return _body; }
        }

        public IReadOnlyList<IArrayBuffer> StaticArrays
        {
            get
            {
                return _staticArrays;
            }
        }

        public MetaData Meta { get; }

        public Variables Variables { get; }

        public ICodeResourceManager Resources { get; }

        public IIdFactory IdFactory { get; }

        public DynamicFunction(string name, Variables globals, ICodeResourceManager resources, IIdFactory idFactory) : base(name)
        {
            _body = new List<IStatement>();
            Variables = globals;
            _staticArrays = new List<IArrayBuffer>();
            Dependencies = new List<ICodeResource>();
            Meta = new MetaData();
            Resources = resources;
            IdFactory = idFactory;
        }

        public override string ToString()
        {
            // Appends only the statement count to the signature, e.g. a function f(a, b) with
            // three statements prints as f(a, b){...3...}.
            return base.ToString() + "{..." + _body.Count + "...}";
        }

        /// <summary>
        /// Declare a static array.
        /// </summary>
        /// <param name="shape"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public IArrayBuffer DeclareStatic(Shape shape, ValueType type, string label = null)
        {
            // Each buffer takes the next id from the shared factory and goes into the static
            // segment, unlike parameter buffers, which Function moves to the stack.
            var buffer = new ArrayBuffer(IdFactory.NextId(), shape, type, MemorySegment.Static, label: label);
            this._staticArrays.Add(buffer);
            return buffer;
        }
    }
}

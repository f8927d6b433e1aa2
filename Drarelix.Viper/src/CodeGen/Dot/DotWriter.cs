/*
 * Renders an ObjectFile as a Graphviz DOT digraph showing statements and the tensors they use. The
 * constructor maps each parameter's bound object to the parameter's name. WriteDotFile emits one
 * cluster per function, drawing its statements through WriteStatement and chaining them in order,
 * then adds blue edges from call nodes to the first statement of the called function.
 * WriteStatement draws a node for each statement and edges to tensor nodes, which WriteExpression
 * declares once per expression object. Node IDs are the letter c followed by the GetHashCode of
 * the statement or of the tensor's source buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Statements;

namespace Drarelix.Viper.CodeGen.Dot
{
    public class DotWriter : IDisposable
    {
        private readonly TextWriter _writer;
        private readonly ObjectFile _obj;
        /// <summary>
        /// Expressions already declared as nodes, so a tensor used by several calls is declared
        /// once.
        /// </summary>
        private readonly HashSet<object> _nodes;
        /// <summary>
        /// Maps a parameter's bound object to the parameter's name, which labels that tensor node
        /// in place of the tensor's own name.
        /// </summary>
        private readonly Dictionary<object, string> _aliases;

        public DotWriter(TextWriter writer, ObjectFile obj)
        {
            _writer = writer;
            _obj = obj;
            _nodes = new HashSet<object>();
            _aliases = new Dictionary<object, string>();
            foreach (StatementListFunction fn in _obj.Functions)
            {
                foreach (FunctionParameter p in fn.Parameters)
                {
                    // Keys are the bound objects, so a later parameter bound to the same object
                    // overwrites the earlier name.
                    _aliases[p.Assignment] = p.Name;
                }
            }
        }

        public void WriteDotFile()
        {
            _writer.WriteLine("digraph G {");
            _writer.WriteLine("  compound=true;");

            foreach (StatementListFunction fn in _obj.Functions)
            {
                WriteFunction(fn);
            }

            // Call edges are added only after every cluster is written, and only for calls at the
            // top level of each body; calls nested in loops get no such edge.
            foreach (StatementListFunction fn in _obj.Functions)
            {
                foreach (IStatement statement in fn.Body)
                {
                    if (statement is FunctionCall call)
                    {
                        if (call.Function is StatementListFunction internalFunc)
                        {
                            // Points at the callee's first statement, because functions have no
                            // node of their own. An empty callee body has no first statement and
                            // gets no edge.
                            IStatement entryPoint = internalFunc.Body.FirstOrDefault();
                            if (entryPoint != null)
                            {
                                _writer.WriteLine($"    c{call.GetHashCode()} -> c{entryPoint.GetHashCode()} [dir=none, color=blue]");
                            }
                        }
                    }
                }
            }

            _writer.WriteLine("}");
        }

        private void WriteFunction(Function function)
        {
            // Graphviz draws a subgraph as a boxed cluster only when its name starts with cluster,
            // so the prefix is required.
            _writer.WriteLine($"  subgraph cluster{function.Name} {{");
            _writer.WriteLine($"    label=\"{function.Name}\";bgcolor=\"#f0f0f0\"");
            if (function is StatementListFunction internalFunc)
            {
                string prevId = null;
                // Each statement is written before its cyan edge from the previous one, so the
                // first statement only gets a node; a function that is not a StatementListFunction
                // gives an empty cluster.
                foreach (IStatement statement in internalFunc.Body)
                {
                    WriteStatement(statement);

                    string nodeId = $"c{statement.GetHashCode()}";
                    if (prevId != null)
                    {
                        _writer.WriteLine($"     {prevId} -> {nodeId} [color=cyan]");
                    }
                    prevId = nodeId;
                }
            }

            _writer.WriteLine("  }");
        }

        private int GetId(ITensor buffer)
        {
            // Tensors are identified by their source buffer, so different tensor objects over the
            // same buffer share one node ID.
            buffer = buffer.SourceBuffer;
            return buffer.GetHashCode();
        }

        private void WriteExpression(IExpression expression)
        {
            // HashSet.Add returns false for an expression already recorded, which stops a second
            // node declaration.
            if (!_nodes.Add(expression))
            {
                return;
            }

            switch (expression)
            {
                case ITensor tensor:
                    {
                        string color;
                        switch (tensor.Segment)
                        {
                            // Fill color encodes the memory segment; the eight-digit hex colors
                            // include an alpha byte, which makes them translucent.
                            case MemorySegment.Stack:
                                color = "#0000ff44";
                                break;
                            case MemorySegment.Buffer:
                                color = "#ffffff44";
                                break;
                            case MemorySegment.Static:
                                color = "gold";
                                break;
                            case MemorySegment.ReadOnly:
                                color = "#ff000044";
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        string label = tensor.Name;
                        // A bound parameter name replaces the tensor name, and the escaped \n puts
                        // the byte size on a second line of the DOT label.
                        if (_aliases.TryGetValue(tensor, out string alias))
                        {
                            label = alias;
                        }
                        label += $"\\n{tensor.ByteSize} bytes";
                        _writer.WriteLine($"    c{GetId(tensor)} [label=\"{label}\"; style=filled; fillcolor=\"{color}\"];");
                    }
                    break;
                // Constants, iterator parameters and computed constants have no node form here and
                // throw.
                case ICompileConstant _:
                case IteratorParameter _:
                case ComputedConstant _:
                    throw new NotImplementedException("TODO");
                default:
                    throw new ArgumentOutOfRangeException(nameof(expression));
            }
        }

        /// <summary>
        /// Narrows an argument to a tensor so its shape can label an edge; any other expression
        /// kind throws.
        /// </summary>
        private ITensor GetBuffer(IExpression expression)
        {
            switch (expression)
            {
                case ITensor tensor:
                    return tensor;
                case ICompileConstant _:
                case IteratorParameter _:
                case ComputedConstant _:
                    throw new NotImplementedException("TODO");
                default:
                    throw new ArgumentOutOfRangeException(nameof(expression));
            }
        }

        private void WriteStatement(IStatement item)
        {
            switch (item)
            {
                case FunctionCall call:
                    {
                        string name = call.Function.Name;

                        /*
                         * Appending buffer to function call.
                         */
                        if (call.Arguments.SingleOrDefault(x => x.Name == "handle")?.Value is ITensor handle)
                        {
                            name += $"\\n(object={handle.Name})";
                        }

                        _writer.WriteLine($"    c{call.GetHashCode()} [label=\"{name}\"; shape=box; style=filled; fillcolor=\"#00ff0044\"];");

                        Dictionary<FunctionParameter, string> aliases = null;
                        // When the object file records an implementation for this call, only
                        // arguments whose parameter is in its parameter list are drawn; with none
                        // recorded, every tensor argument is drawn.
                        if (_obj.Calls.TryGetValue(call, out var implementation))
                        {
                            aliases = implementation.Parameters.ToDictionary(x => x.Parameter, x => x.Alias);
                        }
                        foreach (CallArgument arg in call.Arguments)
                        {
                            // Arguments that match no parameter of the callee, or whose value is
                            // not a tensor, get no edge.
                            if (call.Function.TryGetParameter(arg.Name, out FunctionParameter param))
                            {
                                if (arg.Value is ITensor t)
                                {
                                    if (aliases == null || aliases.ContainsKey(param))
                                    {
                                        // Flags are tested in this order, so a parameter marked
                                        // both Reference and Input gets the undirected gold edge.
                                        // Inputs point from tensor to call and outputs from call
                                        // to tensor, both labeled name=shape; a parameter with
                                        // none of these flags gets an undirected red edge.
                                        if (param.Attributes.HasFlag(ParameterAttributes.Reference))
                                        {
                                            _writer.WriteLine($"    c{call.GetHashCode()} -> c{GetId(t)} [dir=none, color=gold]");
                                            WriteExpression(arg.Value);
                                        }
                                        else if (param.Attributes.HasFlag(ParameterAttributes.Input))
                                        {
                                            _writer.WriteLine($"    c{GetId(t)} -> c{call.GetHashCode()} [label=\"{arg.Name}={GetBuffer(arg.Value)?.Shape}\"]");
                                            WriteExpression(arg.Value);
                                        }
                                        else if (param.Attributes.HasFlag(ParameterAttributes.Output))
                                        {
                                            _writer.WriteLine($"    c{call.GetHashCode()} -> c{GetId(t)} [label=\"{arg.Name}={GetBuffer(arg.Value)?.Shape}\"]");
                                            WriteExpression(arg.Value);
                                        }
                                        else
                                        {
                                            _writer.WriteLine($"    c{call.GetHashCode()} -> c{GetId(t)} [dir=none, color=red]");
                                            WriteExpression(arg.Value);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
                case LoopStatement loop:
                    {
                        // A Count of -1 leaves the count out of the label.
                        if (loop.Count != -1)
                        {
                            _writer.WriteLine($"    c{loop.GetHashCode()} [label=\"loop Count={loop.Count}\"; shape=box; style=filled; fillcolor=cyan];");
                        }
                        else
                        {
                            _writer.WriteLine($"    c{loop.GetHashCode()} [label=\"loop\"; shape=box; style=filled; fillcolor=cyan];");
                        }
                        foreach (IteratorParameter it in loop.Iterators)
                        {
                            // Each iterator draws an edge from its source buffer's node to the
                            // loop, labeled with the iterator name.
                            _writer.WriteLine($"     c{GetId(it.Source)} -> c{loop.GetHashCode()} [label=\"{it.Name}\"]");
                        }
                        string nodeId = $"c{loop.GetHashCode()}";
                        string last = nodeId;
                        // Body statements are chained from the loop node, and the last one links
                        // back to it, drawing the repetition as a cycle; an empty body yields a
                        // self-edge on the loop node. Nested statements are written recursively
                        // inside the same cluster.
                        foreach (IStatement statement in loop.Body)
                        {
                            string curr = $"c{statement.GetHashCode()}";
                            _writer.WriteLine($"     {nodeId} -> {curr} [color=cyan]");
                            nodeId = curr;
                            WriteStatement(statement);
                        }
                        _writer.WriteLine($"     {nodeId} -> {last} [color=cyan]");

                    }
                    break;

                case WhileStatement whileStatement:
                    // Drawn like a loop with no count or iterators: a cycle from the while node
                    // through its body and back.
                    _writer.WriteLine($"    c{whileStatement.GetHashCode()} [label=\"while\"; shape=box; style=filled; fillcolor=cyan];");
                    string nodeId2 = $"c{whileStatement.GetHashCode()}";
                    string last2 = nodeId2;
                    foreach (IStatement statement in whileStatement.Body)
                    {
                        string curr = $"c{statement.GetHashCode()}";
                        _writer.WriteLine($"     {nodeId2} -> {curr} [color=cyan]");
                        nodeId2 = curr;
                        WriteStatement(statement);
                    }
                    _writer.WriteLine($"     {nodeId2} -> {last2} [color=cyan]");

                    break;
                default:
                    // Any other statement type throws, so a new statement kind needs its own case
                    // here.
                    throw new NotImplementedException();
            }
        }

        public void Dispose()
        {
            // The TextWriter passed to the constructor is disposed here, so the caller must not
            // use it afterwards.
            _writer?.Dispose();
        }
    }
}

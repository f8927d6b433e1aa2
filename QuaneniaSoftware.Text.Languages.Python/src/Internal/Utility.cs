/*
 * Holds the results a name resolver produces: a list-backed result collection, a result set
 * wrapping one such collection, and two result kinds, one for a resolved type and one for a
 * resolved variable. Each result keeps a name, a type and an instance flag. Clone copies these
 * values, optionally renaming the result, and a null name keeps the current one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Resolution;

namespace QuaneniaSoftware.Internal;

internal class ResolverResultList : List<IResolverResult>, IResolverResultCollection, IList<IResolverResult>, ICollection<IResolverResult>, IEnumerable<IResolverResult>, IEnumerable
{
    public ResolverResultList()
    {
    }
}

/// <summary>
/// Wraps a single results list that the constructor creates empty; callers fill it through Results,
/// since the property cannot be reassigned from outside.
/// </summary>
internal class ResolverResultSet : IResolverResultSet
{
    private IResolverResultCollection results;

    public IResolverResultCollection Results
    {
        get
        {
            return results;
        }

        private set
        {
            results = value;
        }

    }

    public ResolverResultSet()
    {
        Results = new ResolverResultList();
    }

    public override string ToString()
    {
        // Reports only the count, for example "ResultSet (3 Results)" when three results are held.
        return "ResultSet (" + Results.Count + " Results)";
    }
}

internal class TypeResolverResult : ResolverResultBase, ITypeResolverResult, IResolverResult
{
    private string name;

    private ITypeDefinition type;

    private bool typeIsInstance;

    /// <summary>
    /// The type is required; a null name falls back to the type's own Name, so a result built for a
    /// type named int with no name is named int.
    /// </summary>
    public TypeResolverResult(ITypeDefinition type, string name, bool typeIsInstance)
    {
        if (type == null)
            throw new ArgumentNullException("type");
        this.type = type;
        this.name = name ?? type.Name;
        this.typeIsInstance = typeIsInstance;
    }

    /// <summary>
    /// A null name keeps the current one: cloning a result named x with null gives a new result
    /// named x, with the same type and instance flag.
    /// </summary>
    public override IResolverResult Clone(string name)
    {
        return new TypeResolverResult(Type, name ?? Name, TypeIsInstance);
    }

    public override ResolverResultKind Kind
    {
        get
        {
            return ResolverResultKind.Type;
        }

    }

    public override string Name
    {
        get
        {
            return name;
        }

    }

    public override string ToString()
    {
        return "TypeResult [" + Name + "]";
    }

    public override ITypeDefinition Type
    {
        get
        {
            return type;
        }

    }

    public override bool TypeIsInstance
    {
        get
        {
            return typeIsInstance;
        }

    }
}

internal class VariableResolverResult : ResolverResultBase, IVariableResolverResult, IResolverResult
{
    private string name;

    private ITypeDefinition type;

    private bool typeIsInstance;

    private IVariableDefinition variable;

    /// <summary>
    /// Only the variable is required; type may be null, and a null name falls back to the
    /// variable's Name.
    /// </summary>
    public VariableResolverResult(IVariableDefinition variable, string name, ITypeDefinition type, bool typeIsInstance)
    {
        if (variable == null)
            throw new ArgumentNullException("variable");
        Variable = variable;
        this.name = name ?? variable.Name;
        this.type = type;
        this.typeIsInstance = typeIsInstance;
    }

    /// <summary>
    /// Carries over the same variable, type and instance flag; only the name can change.
    /// </summary>
    public override IResolverResult Clone(string name)
    {
        return new VariableResolverResult(Variable, name ?? Name, Type, TypeIsInstance);
    }

    public override ResolverResultKind Kind
    {
        get
        {
            return ResolverResultKind.Variable;
        }

    }

    public override string Name
    {
        get
        {
            return name;
        }

    }

    public override string ToString()
    {
        return "VariableResult [" + Name + "]";
    }

    public override ITypeDefinition Type
    {
        get
        {
            return type;
        }

    }

    public override bool TypeIsInstance
    {
        get
        {
            return typeIsInstance;
        }

    }

    public IVariableDefinition Variable
    {
        get
        {
            return variable;
        }

        private set
        {
            variable = value;
        }

    }
}

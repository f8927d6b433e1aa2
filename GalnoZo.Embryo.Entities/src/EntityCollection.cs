using System.Diagnostics.CodeAnalysis;
using System.Collections.Immutable;

namespace GalnoZo.Embryo.Entities;

/// <summary>
/// A collection of entities, indexed by id.
/// Immutable.
/// </summary>
/// <typeparam name="TId">
/// The type of the entity id.
/// </typeparam>
/// <typeparam name="TEntity">
/// The type of the entity.
/// </typeparam>
public record EntityCollection<TId, TEntity>(
    IImmutableDictionary<TId, TEntity> Entities,
    IImmutableList<TId> Ids
)
{
    /// <summary>
    /// Shared empty instance; sharing it works because every operation returns a new collection
    /// rather than changing this one.
    /// </summary>
    public static readonly EntityCollection<TId, TEntity> Empty = new();

    public EntityCollection()
        : this(ImmutableDictionary<TId, TEntity>.Empty, ImmutableArray<TId>.Empty) { }

    public int Count => Entities.Count;

    public EntityCollection<TId, TEntity> Add(TId id, TEntity entity)
    {
        // Dictionary Add throws on a duplicate id, which keeps Ids free of duplicates; Ids records
        // insertion order.
        return this with { Entities = Entities.Add(id, entity), Ids = Ids.Add(id) };
    }

    public EntityCollection<TId, TEntity> AddRange(IEnumerable<(TId id, TEntity entity)> entities)
    {
        // Materialised once because the sequence is read twice below; a lazy or one-shot
        // enumerable would otherwise yield different pairs for the dictionary and the id list.
        var entityList = entities as ICollection<(TId id, TEntity entity)> ?? entities.ToList();

        return this with
        {
            Entities = Entities.AddRange(
                entityList.Select(pair => new KeyValuePair<TId, TEntity>(pair.id, pair.entity))
            ),
            Ids = Ids.AddRange(entityList.Select(pair => pair.id))
        };
    }

    public EntityCollection<TId, TEntity> AddRange(
        IEnumerable<KeyValuePair<TId, TEntity>> entities
    )
    {
        var entityList =
            entities as ICollection<KeyValuePair<TId, TEntity>> ?? entities.ToList();

        return this with
        {
            Entities = Entities.AddRange(entityList),
            Ids = Ids.AddRange(entityList.Select(pair => pair.Key))
        };
    }

    public EntityCollection<TId, TEntity> Remove(TId id)
    {
        // Removing an absent id leaves both parts unchanged rather than failing.
        return this with { Entities = Entities.Remove(id), Ids = Ids.Remove(id) };
    }

    public EntityCollection<TId, TEntity> RemoveRange(IEnumerable<TId> ids)
    {
        // The ids sequence is enumerated twice here, once for each part.
        return this with { Entities = Entities.RemoveRange(ids), Ids = Ids.RemoveRange(ids) };
    }

    public EntityCollection<TId, TEntity> Clear()
    {
        return this with { Entities = Entities.Clear(), Ids = Ids.Clear() };
    }

    /// <summary>
    /// If the id exists, the entity is updated.
    /// If the id doesn't exist, returns the current instance.
    /// </summary>
    public EntityCollection<TId, TEntity> Set(TId id, TEntity entity)
    {
        // Replacing a value never changes insertion order, so Ids stays as it is.
        return Entities.ContainsKey(id) ? this with { Entities = Entities.SetItem(id, entity) } : this;
    }

    /// <summary>
    /// If the id doesn't exist, the entity is added.
    /// If the id exists, updates the entity.
    /// </summary>
    public EntityCollection<TId, TEntity> SetOrAdd(TId id, TEntity entity)
    {
        // For a new id: Entities grows by one and the id goes to the end of Ids; an existing id
        // keeps its position.
        return this with
        {
            Entities = Entities.SetItem(id, entity),
            Ids = Entities.ContainsKey(id) ? Ids : Ids.Add(id)
        };
    }

    public EntityCollection<TId, TEntity> Update(TId id, Func<TEntity, TEntity> update)
    {
        // Missing id returns the same instance and never calls the update function.
        if (!Entities.TryGetValue(id, out var entity))
        {
            return this;
        }

        var result = update(entity);

        // Don't update if the result is identical.
        if (Equals(result, entity))
        {
            return this;
        }

        return this with { Entities = Entities.SetItem(id, result) };
    }

    public bool TryGet(TId id, [MaybeNullWhen(false)] out TEntity entity)
    {
        if (Entities.TryGetValue(id, out var value))
        {
            entity = value;
            return true;
        }

        entity = default;
        return false;
    }
}

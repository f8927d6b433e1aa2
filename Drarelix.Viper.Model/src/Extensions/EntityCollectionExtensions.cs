using GalnoZo.Embryo.Entities;

namespace Drarelix.Viper.Model;

public static class EntityCollectionExtensions
{
    /// <summary>
    /// Collects the entities keyed by the id that getId gives each; a repeated id throws.
    /// </summary>
    public static EntityCollection<TId, TEntity> ToEntityCollection<TId, TEntity>(this IEnumerable<TEntity> entities, Func<TEntity, TId> getId)
    {
        return EntityCollection<TId, TEntity>.Empty.AddRange(entities.Select(entity => (getId(entity), entity)));
    }
}

/*
 * A view that is initialised with its entity and that entity's data.
 */
using Mimenia.SDK.Entities;

public interface IEntityView
{
    void Init(EntityBase _base, EntityData _data);
}

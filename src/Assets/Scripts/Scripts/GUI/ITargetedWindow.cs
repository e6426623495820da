/*
 * Implemented by windows that report the entities they target.
 */
using Mimenia.SDK.Entities;

namespace Mimenia.SDK.GUI
{
    public interface ITargetedWindow
    {
        EntityBase[] GetTargets();
    }
}

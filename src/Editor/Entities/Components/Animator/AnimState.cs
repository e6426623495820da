/*
 * Serializable pair of an animator state's byte index and name.
 */
using System;

namespace Mimenia.SDK.Entities
{
    [Serializable]
    public struct AnimState
    {
        public byte Index;
        public string Name;
    }
}

/*
 * Bit flags for update frequency; per frame and per second can be combined.
 */
using System;

namespace Mimenia.SDK.Entities
{
    [Flags]
    public enum UpdateEvent
    {
        Noone = 0,
        PerFrame = 1 << 0,
        PerSecond = 1 << 1
    }
}

/*
 * A request's parameters, keyed by StoreParamName, with each value held as a string.
 */
using System.Collections.Generic;

namespace Mimenia.SDK.Networking
{
    public class MessageArgs : Dictionary<StoreParamName, string>
    {
    }
}

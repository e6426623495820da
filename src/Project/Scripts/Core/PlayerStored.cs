/*
 * Declares two empty marker attributes with no data or behavior.
 */
using UnityEngine;
using System;


namespace Mimenia.SDK
{
    public class PlayerStoredOptionalAttribute: Attribute
    {
    }
    public class PlayerStoredMainOnlyAttribute: Attribute
    {
    }
}

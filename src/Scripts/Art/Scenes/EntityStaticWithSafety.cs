/*
 * After base initialization, switches the entity's map object, when present, to the
 * NormalWithSafety type.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using System;
using UnityEngine;

public class EntityStaticWithSafety : EntityStatic
{
    protected override void Init()
    {
        base.Init();
        if (Map != null)
        {
            Map.ObjectType = MapObject.Type.NormalWithSafety;
        }
    }
}

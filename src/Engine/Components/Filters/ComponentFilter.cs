/*
 * Keeps this component's filter objects and their GUI labels; ComponentFilterSettings reaches
 * Filters by casting its Owner to this type.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

[ExecuteInEditMode]
public class ComponentFilter : ComponentBase<ComponentFilterSettings, ComponentFilterData>
{

	public List<FilterBase> Filters = new List<FilterBase> ();
	public GUIContent[] FilterNames = new GUIContent[0];

	public override string NameShort (){
		return "FLT";
	}
	public override string NameFull (){
		return "Filter";
	}

	protected override void OnEnable ()
	{
		base.OnEnable ();		

	}
}

/*
 * Holds a scene object's link to a TutorialStage, with a Transform and a sibling index.
 */
using System;
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.Tutorial {
	[ExecuteInEditMode]
	public class TutorialStageView : MonoBehaviour {
		[NonSerialized]
		public bool IsDestroyed;
		public TutorialStage Target;
		public Transform Transform;
		public int SiblingIndex;
	}
}

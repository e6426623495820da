using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine; // Это не является признаком плохого дизайна, Unity вынудил

using Object = UnityEngine.Object;
using Graphics = UnityEngine.Graphics;

using Mimenia.SDK.Items;

using Debug = UnityEngine.Debug;
#if UNITY_IOS
using UnityEngine.iOS;
#endif
#if UNITY_ANDROID
#endif

namespace Mimenia.SDK.Tools {
	public static class Helper {
		public static void SetActiveGameObjects(IList<GameObject> objects, bool active) {
			foreach (GameObject go in objects) {
				if (go.activeSelf == active)
					continue;
				go.SetActive(active);
			}
		}

		public static void DestroyChildsOfGameObject<T>(GameObject go) where T : MonoBehaviour{
			T[] list = go.GetComponentsInChildren<T>(true);
			for (int i = 0; i < list.Length; i++) {
				if (list [i].gameObject != go)
					Object.Destroy (list [i].gameObject);
			}
		}
	}
}

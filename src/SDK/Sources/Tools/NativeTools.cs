using System;
using UnityEngine;

namespace Mimenia.SDK.Tools {
	// the game's Android plugin: licence, device id, links, quit
	public static class NativeTools {
		static readonly string[] stores = { "com.android.vending", "com.amazon.venezia", "com.farsitel.bazaar" };

		// installed from a store and confirmed by the store's licence server
		public static bool isLegal {
			get {
				return Application.installMode == ApplicationInstallMode.Store
					&& Array.IndexOf(stores, Application.installerName) >= 0
					&& NativePlugin.Licence.Check(Application.identifier);
			}
		}

		public static string IMEI {
			get { return SystemInfo.deviceUniqueIdentifier; }
		}

		public static void OpenURL(string _url) {
			Application.OpenURL(_url);
		}

		public static void QuitApplication() {
			Application.Quit();
		}
	}
}

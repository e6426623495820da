/*
 * Waits WaitTime seconds after Start, then loads SceneName additively in the background at
 * priority 0 and activates it as soon as it has loaded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class SceneAddLoader : MonoBehaviour
{
	public string SceneName = "main_additive";

	public float WaitTime = 1;

	private IEnumerator Start()
	{
		yield return new WaitForSeconds(WaitTime);

		AsyncOperation loading=SceneManager.LoadSceneAsync(SceneName, LoadSceneMode.Additive);
		
		loading.priority=0;
		loading.allowSceneActivation=true;
	}
}

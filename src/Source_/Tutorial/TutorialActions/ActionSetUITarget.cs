/*
 * Stores UI targets as text paths so a tutorial asset can refer to scene objects, and turns them
 * back into GameObjects when they are read. The Data getter resolves every path once and caches
 * the result until the active scene changes or the component is disabled. The setter rebuilds the
 * paths from a list of objects. Begin hands the resolved objects to Owner.UITargets and completes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// OnEnable and OnDisable also run in the editor, so the cache resets there too.
/// </summary>
[ExecuteInEditMode]
public class TutorialActionSetUITarget : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Targets/UISelect";
	public const string Description = "Указывает элемент интерфейса в качетсве цели.";

	private bool isInitialized;

	/// <summary>
	/// Each entry is the scene name followed by the object names from root to target, joined by
	/// '/'.
	/// </summary>
	[SerializeField] private string[] objectPath = new string[ 1 ];
	private List<GameObject> data = new List<GameObject>();

	public List<GameObject> Data
	{
		get
		{
			// Paths are resolved on the first read; an unresolved path adds null, which keeps
			// indexes aligned with objectPath.
			if( !isInitialized )
			{
				data.Clear();

				for( int i = 0; i < objectPath.Length; i++ )
				{
					string path = objectPath[ i ];
					data.Add( FindObjectAtPath( path ) );
				}

				isInitialized = true;
			}

			return data;
		}
		set
		{
			data = value;
			// Null objects are saved as empty paths so the array keeps one entry per list item.
			objectPath = new string[ data.Count ];
			for( int i = data.Count - 1; i >= 0; i-- )
				objectPath[ i ] = data[ i ] != null ? GetPath( data[ i ].transform ) : string.Empty;
		}
	}

	public void UpdateSerialization()
	{
		// Rewrites objectPath from the objects currently held.
		Data = data;
	}

	private static string GetPath( Transform _current )
	{
		if( _current.parent == null )
		{
			// Example: a Button under Canvas in scene Main gives Main/Canvas/Button.
			return _current.gameObject.scene.name + "/" + _current.name;
		}
		return GetPath( _current.parent ) + "/" + _current.name;
	}

	private static GameObject FindObjectAtPath( string _path )
	{
		if( _path == null )
			return null;

		string[] parts = _path.Split( '/' );

		if( parts.Length == 0 )
			return null;

		// When the first part names a loaded scene, matching starts at the second part among that
		// scene's root objects.
		Scene scene = SceneManager.GetSceneByName( parts[ 0 ] );
		if( scene.isLoaded )
			return GetObjectAtPath( scene.GetRootGameObjects(), parts, 1 );

		// Otherwise the path is read as having no scene prefix and each loaded scene is tried,
		// last first, and the first match wins.
		for( int i = SceneManager.sceneCount - 1; i >= 0; i-- )
		{
			scene = SceneManager.GetSceneAt( i );

			if( !scene.isLoaded )
				continue;

			GameObject root = GetObjectAtPath( scene.GetRootGameObjects(), parts, 0 );
			if( root != null )
				return root;
		}

		Debug.LogError( "Can't find UI at path: " + _path );
		return null;
	}

	private static GameObject GetObjectAtPath( GameObject[] _objectList, string[] _pathParts, int _depth )
	{
		string targetName = _pathParts[ _depth ];
		bool isFinalPart = _depth >= _pathParts.Length - 1;

		for( int i = 0; i < _objectList.Length; i++ )
		{
			GameObject g = _objectList[ i ];
			// Only the first object with a matching name is followed; later siblings with the same
			// name are not searched.
			if( g.name == targetName )
			{
				if( isFinalPart )
					return g;

				Transform t = g.transform;

				GameObject[] children = new GameObject[ t.childCount ];

				for( int j = t.childCount - 1; j >= 0; j-- )
				{
					children[ j ] = t.GetChild( j ).gameObject;
				}

				return GetObjectAtPath( children, _pathParts, _depth + 1 );
			}
		}
		return null;
	}

	protected override void Begin()
	{
		Owner.UITargets.Clear();
		Owner.UITargets.AddRange( Data );
		GameCamera.UpdateRestrictions();
		Complete();
	}

	private void OnEnable()
	{
		SceneManager.activeSceneChanged += ClearData;
	}

	private void ClearData( Scene arg0, Scene scene )
	{
		data.Clear();
		isInitialized = false;
	}

	private void OnDisable()
	{
		SceneManager.activeSceneChanged -= ClearData;
		data.Clear();
		isInitialized = false;
	}
}

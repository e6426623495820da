/*
 * Orders a target list in place, with one overload for scene objects and one for entities that
 * follow the same steps. Random and Reversed rebuild the list from a copy, while LeftToRight,
 * RightToLeft and CameraDistance call List.Sort with comparers based on the current game camera.
 * SetTarget uses these after gathering entities, and the standalone Sort action uses them too.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class TutorialActionSetTarget : Mimenia.SDK.Tutorial.TutorialAction
{
	/// <summary>
	/// The explicit numbers are what gets stored, so changing one would remap saved orders.
	/// </summary>
	public enum OrderType : byte
	{
		NoChanged = 0,
		Reversed = 4,
		LeftToRight = 1,
		RightToLeft = 2,
		Random = 3,
		CameraDistance = 5
	}

	private static int SortL2R( GameObject _e1, GameObject _e2 )
	{
		Vector3 normal = GameCamera.instance.camera.transform.right;
		// Projects each position onto the camera's right axis. Example: right = (1,0,0), first
		// object at x 2, second at x 5: 2 - 5 = -3, sign -1, so the first sorts before the second.
		float distance = Vector3.Dot( normal, _e1.transform.position ) - Vector3.Dot( normal, _e2.transform.position );
		return Math.Sign( distance );
	}

	private static int SortByDistance( GameObject _e1, GameObject _e2, Vector3 _center )
	{
		// Squared distances skip the square root but keep the same order; nearer objects sort
		// first.
		float distance = ( _center - _e1.transform.position ).sqrMagnitude - ( _center - _e2.transform.position ).sqrMagnitude;
		return Math.Sign( distance );
	}

	public static void SortTargets( List<GameObject> _list, OrderType _order )
	{
		if( _order == OrderType.NoChanged)
			return;

		switch( _order )
		{
			case OrderType.Random:
			{
				List<GameObject> list = new List<GameObject>( _list );
				_list.Clear();

				// Draws without replacement; integer Range excludes its upper bound, so index
				// always points into the list.
				while( list.Count > 0 )
				{
					int index = UnityEngine.Random.Range( 0, list.Count );
					_list.Add( list[ index ] );
					list.RemoveAt( index );
				}
				break;
			}
			case OrderType.Reversed:
			{
				List<GameObject> list = new List<GameObject>( _list );
				_list.Clear();

				for( int i = list.Count - 1; i >= 0; i-- )
					_list.Add( list[ i ] );

				break;
			}
			case OrderType.CameraDistance:
			{
				Vector3 pivot = GameCamera.instance.GetPivot();
				// The pivot is read once so every comparison uses the same centre.
				_list.Sort( ( _l, _r ) => SortByDistance( _l, _r, pivot ) );
				break;
			}
			case OrderType.LeftToRight:
				// List.Sort is not stable, so targets with equal projections may swap places.
				_list.Sort( SortL2R );
				break;
			case OrderType.RightToLeft:
				// Swapping the arguments reverses the left-to-right result.
				_list.Sort( ( e1, e2 ) => SortL2R( e2, e1 ) );
				break;
		}
	}

	/// <summary>
	/// Entity version of the same comparison, using the view's world position.
	/// </summary>
	private static int SortL2R( Mimenia.SDK.Entities.EntityBase _e1, Mimenia.SDK.Entities.EntityBase _e2 )
	{
		Vector3 normal = GameCamera.instance.camera.transform.right;
		float distance = Vector3.Dot( normal, _e1.ViewObjectWorldPosition ) - Vector3.Dot( normal, _e2.ViewObjectWorldPosition );
		return Math.Sign( distance );
	}

	private static int SortByDistance( Mimenia.SDK.Entities.EntityBase _e1, Mimenia.SDK.Entities.EntityBase _e2, Vector3 _center )
	{
		float distance = ( _center - _e1.ViewObjectPosition ).sqrMagnitude - ( _center - _e2.ViewObjectPosition ).sqrMagnitude;
		return Math.Sign( distance );
	}

	public static void SortTargets( List<Mimenia.SDK.Entities.EntityBase> _list, OrderType _order )
	{
		if( _order == OrderType.NoChanged)
			return;

		switch( _order )
		{
			case OrderType.Random:
			{
				List<Mimenia.SDK.Entities.EntityBase> list = new List<Mimenia.SDK.Entities.EntityBase>( _list );
				_list.Clear();

				while( list.Count > 0 )
				{
					int index = UnityEngine.Random.Range( 0, list.Count );
					_list.Add( list[ index ] );
					list.RemoveAt( index );
				}
				break;
			}
			case OrderType.Reversed:
			{
				List<Mimenia.SDK.Entities.EntityBase> list = new List<Mimenia.SDK.Entities.EntityBase>( _list );
				_list.Clear();

				for( int i = list.Count - 1; i >= 0; i-- )
					_list.Add( list[ i ] );

				break;
			}
			case OrderType.CameraDistance:
			{
				Vector3 pivot = GameCamera.instance.GetPivot();
				_list.Sort( ( _l, _r ) => SortByDistance( _l, _r, pivot ) );
				break;
			}
			case OrderType.LeftToRight:
				_list.Sort( SortL2R );
				break;
			case OrderType.RightToLeft:
				_list.Sort( ( e1, e2 ) => SortL2R( e2, e1 ) );
				break;
		}
	}
}

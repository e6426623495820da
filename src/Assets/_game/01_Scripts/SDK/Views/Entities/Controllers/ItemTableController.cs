/*
 * Shows an entity's job-queue output as a row of child sprite icons and animates them. Awake finds
 * the entity view and its ComponentJobQueueData, subscribes to drop updates (and to production
 * events when UseGrowthAnimation is set), then fills the icons from the current drops. UpdateIcons
 * keeps icons that still match a production, hides the rest, and hands free icons to the remaining
 * drops. With SplitDrop set it gives one icon per unit; otherwise it gives one icon per drop.
 * While drops exist, a coroutine picks an occupied icon every 1.5 to 3 seconds and shakes, hops or
 * pulses it, restoring its transform afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using Random = System.Random;

[ExecuteInEditMode]
public class
	ItemTableController : MonoBehaviour
{	
	/// <summary>
	/// Selects which idle coroutine AnimStart runs; None starts none.
	/// </summary>
	public enum AnimationType {
		None,
		Shaking,
		Jumping,
		/// <summary>
		/// incresing size of elements
		/// </summary>
		Pulsing
	}
		
	/// <summary>
	/// Tracks, within one UpdateIcons pass, how much of one production is still not assigned to
	/// icons; Count starts at the production's own count.
	/// </summary>
	private class TableElement {
		public EntityProduction Item;
		public int Count;

		public TableElement (EntityProduction _element)
		{
			Item = _element;
			Count = _element.Count;
		}
	}

	[NonSerialized]
	[HideInInspector]
	public EntityView View;
	[NonSerialized]
	[HideInInspector]
	public ComponentJobQueueData
		Data;

	/// <summary>
	/// Guards against subscribing twice, since Awake calls OnEnable itself before the engine's own
	/// OnEnable call.
	/// </summary>
	private bool isSubscribed;

	public Sprite[]
		GrowthFrames = new Sprite[]{ };

	[SerializeField]
	private TableItem[] icons;
	[SerializeField]
	[Candlelight.PropertyBackingField ("IsClickable")]
	private bool isClickable;
	[SerializeField]
	[Candlelight.PropertyBackingField ("DisableAutoScale")]
	private bool disableAutoScale;

	public bool SplitDrop;
	public bool UseGrowthAnimation;
	public AnimationType Animation;

	public Sprite CustomProductionSprite;

	/// <summary>
	/// Setting it pushes the value to every entry in icons.
	/// </summary>
	public bool IsClickable {
		get { return isClickable; }
		set {
			isClickable = value;

			foreach ( TableItem item in icons ) {
				item.IsClickable = value;
			}
		}
	}
	/// <summary>
	/// Applied inverted on the icons: true here turns each icon's AutoScale off.
	/// </summary>
	public bool DisableAutoScale {
		get { return disableAutoScale; }
		set {
			disableAutoScale = value;
			
			foreach ( TableItem item in icons ) {
				item.AutoScale = ! value;
			}
		}
	}
	/// <summary>
	/// Non-null while an idle animation runs, which stops AnimStart from starting a second one.
	/// </summary>
	private UnityEngine.Coroutine
		AnimRoutine;

	/// <summary>
	/// Round-robin cursor into icons, advanced by GetDrop.
	/// </summary>
	private int DropIndex;

	/// <summary>
	/// The icon being animated and its saved local scale and position, which ResetDrop and AnimStop
	/// put back.
	/// </summary>
	private Transform trans;
	private Vector3 scale;
	private Vector3 position;

	private void Awake () {
		// Without icons there is nothing to show, so the component removes itself before looking
		// anything else up.
		if ( icons.Length == 0 ) {
			Debug.LogError ("No icons listed. You probably do not have any ItemTable objects inside or forgot to apply the prefab.");

			Destroy (this);
			return;
		}

		View = GetComponent<EntityView> ();

		if ( View == null ) {
			Destroy ();
			return;
		}

		Data = View.Entity.GetData <ComponentJobQueueData>();

		if ( Data == null ) {
			Debug.LogError ("Item Table Error! Entity does not have ComponentJobQueueData");
			Destroy ();
			return;
		}

		// Subscribes now that Data is known; isSubscribed turns the engine's later OnEnable call
		// into a no-op.
		OnEnable ();

		// A job that is already running when the view appears gets its growth icon at once instead
		// of waiting for the next begin event.
		if ( UseGrowthAnimation && Data.GetCurrentJob () != null ) {
			BeginGrowth (Data, Data.GetCurrentJob ());
		}

		UpdateTable (Data);
	}

	/// <summary>
	/// Hides each icon and clears its drop through Set(null, true) before removing the component,
	/// so no icons stay visible.
	/// </summary>
	private void Destroy () {
		for ( int index = icons.Length - 1; index >= 0; --index ) {
			icons[index].Set (null, true);
		}

		Destroy (this);
	}

	/// <summary>
	/// Collects the child TableItems, links each back to this controller, and reapplies the stored
	/// clickable and auto-scale flags through the property setters.
	/// </summary>
	public void FindIcons () {
		icons = GetComponentsInChildren <TableItem> ();

		foreach ( TableItem item in icons ) {
			item.Owner = this;
		}

		IsClickable = isClickable;
		DisableAutoScale = disableAutoScale;
	}

	private void OnEnable () {
		if ( Data == null || isSubscribed ) {
			return;
		}

		isSubscribed = true;

		Data.OnDropUpdate += UpdateTable;

		if ( UseGrowthAnimation ) {
			Data.OnProduceBegin += BeginGrowth;
			Data.OnProduceUpdate += UpdateGrowth;
			Data.OnProduceFinish += EndGrowth;
		}
	}

	private void OnDisable () {
		if ( Data == null || ! isSubscribed ) {
			return;
		}

		isSubscribed = false;

		Data.OnDropUpdate -= UpdateTable;

		// Uses the same UseGrowthAnimation test as OnEnable so that the same handlers are removed.
		if ( UseGrowthAnimation ) {
			Data.OnProduceBegin -= BeginGrowth;
			Data.OnProduceUpdate -= UpdateGrowth;
			Data.OnProduceFinish -= EndGrowth;
		}
	}

	private void UpdateTable (ComponentJobQueueData _data) {
		// Copies the drops into a new list, assigns icons, then starts an idle animation if none
		// is running.
		UpdateIcons (new List<EntityDrop> (_data.GetDrop ()), ApplyDrop);
		AnimStart ();
	}

	private void ApplyDrop (TableItem _tableItem, EntityDrop _entityDrop)
	{
		// When CustomProductionSprite is set, it replaces each drop's own icon.
		if ( CustomProductionSprite == null ) {
			_tableItem.Set (_entityDrop);
		}
		else {
			_tableItem.Set (_entityDrop, CustomProductionSprite);
		}
	}

	private void ApplyJob (TableItem _tableItem, EntityJob _entityDrop)
	{
		// Shows the job's item icon but leaves Drop as is; UpdateIcons assigns the job to Drop
		// right after this call.
		_tableItem.Set (_entityDrop.AsItem.icon, false);
	}

	private void BeginGrowth(ComponentJobQueueData _data, EntityJob _entityJob)
	{
		UpdateIcons (new List<EntityJob> { _entityJob }, ApplyJob);
		UpdateGrowth (_data, _entityJob);
	}

	private void EndGrowth(ComponentJobQueueData _data, EntityJob _entityJob)
	{
		// Hides every icon currently assigned to the finished job.
		for ( int index = icons.Length - 1; index >= 0; --index ) {
			if ( icons[index].Drop == _entityJob ) {
				icons[index].Reset ();
			}
		}
	}
	
	private void UpdateGrowth(ComponentJobQueueData _data, EntityJob _job)
	{
		if ( icons.Length == 0 ) {
			return;
		}

		// Maps the job's Timer onto a frame so frames advance as Timer falls: with 4 frames and
		// Length 10, Timer 10 gives floor(4*9/10)=3 and frame 0, and Timer 1 gives 0 and frame 3.
		int index = GrowthFrames.Length - Mathf.FloorToInt (GrowthFrames.Length * ((float) (_job.Timer - 1) / (float) _job.Length)) - 1;

		for ( int i = icons.Length - 1; i >= 0; --i ) {
			if ( icons[i].Drop != _job ) {
				continue;
			}
			
			icons[i].Set (GrowthFrames[index], false);
		}
	}

	/// <summary>
	/// Works in two passes. First, each icon that holds a production keeps it while that production
	/// has count left, and is hidden otherwise. Second, each empty icon takes the next drop with
	/// count remaining. Each icon reduces Count by 1 when SplitDrop is set, and by the whole
	/// production count otherwise. Example: with SplitDrop, one drop of count 3 and five empty
	/// icons, three icons show it and two stay hidden.
	/// </summary>
	private void UpdateIcons<T> (List<T> drops, Action<TableItem, T> _applyIcon) where T : EntityProduction {
		Dictionary<EntityProduction, TableElement> dropDictionary = new Dictionary<EntityProduction, TableElement> ();
		
		foreach ( T drop in drops ) {
			// Each production may appear only once in drops, since Add rejects duplicate keys.
			dropDictionary.Add (drop, new TableElement (drop));
		}

		foreach ( TableItem item in icons ) {
			EntityProduction production = item.Drop;

			if ( production != null ) {
				// A held production missing from drops gets a fresh element from its own Count, so
				// its icon stays unless that Count is zero or less.
				TableElement element = dropDictionary.ContainsKey (production) ? dropDictionary [production] : new TableElement (production);

				if ( element.Count <= 0 ) {
					item.Reset ();
				}
				else {
					element.Count -= SplitDrop ? 1 : production.Count;
				}
			}
			else {
				item.Reset ();
			}
		}

		// With no drops, every held icon has already been checked, so nothing is left to assign.
		if ( drops.Count == 0 ) {
			return;
		}

		int dropsIndex = 0;
		TableElement tableElement = null;
		
		foreach ( TableItem item in icons ) {
			if ( item.Drop != null ) {
				continue;
			}

			if ( tableElement == null ) {
				// Skips drops whose count the first pass already used up.
				while ( dropsIndex < drops.Count ) {
					tableElement = dropDictionary [drops [dropsIndex++]];

					if ( tableElement.Count <= 0 ) {
						tableElement = null;
					}
					else {
						break;
					}
				}
			}

			if ( tableElement == null ) {
				// All drops are placed; any remaining empty icons stay hidden.
				break;
			}

			_applyIcon.Invoke (item, (T)tableElement.Item); 
			// Assigning Drop here covers ApplyJob, whose Set call leaves Drop untouched.
			item.Drop = tableElement.Item;
			tableElement.Count -= SplitDrop ? 1 : tableElement.Item.Count;

			if ( tableElement.Count <= 0 ) {
				tableElement = null;
			}
		}
	}

	/// <summary>
	/// Stops the running idle animation and puts the current icon back at its saved position and
	/// scale.
	/// </summary>
	private void AnimStop () {
		if ( AnimRoutine != null ) {
			StopCoroutine (AnimRoutine);
			AnimRoutine = null;

			if ( trans != null ) {
				trans.localPosition = position;
				trans.localScale = scale;
			}
		}
	}

	private void AnimStart () {
		if ( Animation == AnimationType.None || AnimRoutine != null ) {
			return;
		}

		// No animation starts while the queue holds no drops; the next drop update tries again
		// through UpdateTable.
		if ( ! Data.GotDrop () ) {
			return;
		}

		trans = null;
		DropIndex = 0;

		IEnumerator routine = null;

		switch ( Animation ) {
			case AnimationType.Pulsing: {
					routine = AnimPulse ();
					break;
				}

			case AnimationType.Shaking: {
					routine = AnimShake ();
					break;
				}

			case AnimationType.Jumping: {
					routine = AnimJump ();
					break;
				}
		}

		if ( routine != null ) {
			AnimRoutine = StartCoroutine (routine);
		}
	}

	private bool GetDrop () {
		if ( ! Data.GotDrop () ) {
			trans = null;
			return false;
		}

		for ( int i = 0; i < icons.Length; ++i ) {
			// Steps the cursor before testing, so successive calls rotate through the occupied
			// icons; with 3 icons and the cursor at 2, it checks 0, then 1, then 2.
			DropIndex = ( DropIndex += 1 ) % icons.Length;

			if ( icons [DropIndex].Drop != null ) {
				trans = icons [DropIndex].transform;
				// Saves the icon's transform before animating so that ResetDrop can restore it.
				scale = trans.localScale;
				position = trans.localPosition;
				return true;
			}
		}

		trans = null;
		return false;
	}

	private void ResetDrop () {
		if ( trans != null ) {
			trans.localPosition = position;
			trans.localScale = scale;
		}
	}

	/// <summary>
	/// Every 1.5 to 3 seconds, takes the next occupied icon and plays a hop of about 0.9 s
	/// (progress grows at 1.1 per second), sampling the offset and squash keyframes at that
	/// progress.
	/// </summary>
	private IEnumerator AnimJump () {
		Vector3[] pos = {
			Vector3.zero,
			Vector3.zero,
			Vector3.up * 0.1f,
			Vector3.up * 0.12f,
			Vector3.up * 0.09f,
			Vector3.zero,
			Vector3.zero
		};
		Vector3[] scl = {
			Vector3.one,
			new Vector3 (1.05f, 0.95f, 1f),
			new Vector3 (0.95f, 1.05f, 1f),
			new Vector3 (0.99f, 1.01f, 1f),
			Vector3.one,
			new Vector3 (0.99f, 1.01f, 1f),
			new Vector3 (0.95f, 1.05f, 1f),
			new Vector3 (0.93f, 1.10f, 1f),
			new Vector3 (1.08f, 0.92f, 1f),
			Vector3.one
		};

		while ( Data.GotDrop () ) {
			yield return new WaitForSeconds (UnityEngine.Random.Range (1.5f, 3.0f));
			
			if ( ! GetDrop () ) {
				break;
			}

			float progress = 0;
			
			while ( progress < 1 ) {
				if ( trans == null ) {
					break;
				}

				// Offsets are added to, and scales multiplied by, the saved values, so the icon's
				// own layout is kept.
				trans.localPosition = position + Extensions.Lerp (pos, progress);
				trans.localScale = Vector3.Scale (Extensions.Lerp (scl, progress), scale);
				progress += Time.deltaTime * 1.1f;
				yield return null;
			}

			ResetDrop ();
		}

		// Runs after the loop ends, clearing AnimRoutine so that AnimStart can start again later.
		AnimStop ();
	}

	private IEnumerator AnimShake () {
		Vector3[] randomPositions = new Vector3[5];

		for ( int i = randomPositions.Length - 1; i >= 0; --i ) {
			// Five offsets from RandomXY with bounds -0.01 and 0.01, fixed for this run of the
			// coroutine.
			randomPositions [i] = Vector2.one.RandomXY (-0.01f, 0.01f);
		}

		while ( Data.GotDrop () ) {
			yield return new WaitForSeconds (UnityEngine.Random.Range (1.5f, 3.0f));
			
			if ( ! GetDrop () ) {
				break;
			}

			float progress = 0;
			
			while ( progress < 1 ) {
				if ( trans == null ) {
					break;
				}

				// sin(pi*progress) is 0 at both ends and 1 halfway, so the shake fades in and out
				// over about one second.
				trans.localPosition = position + Extensions.Lerp (randomPositions, progress) * Mathf.Sin (Mathf.PI * progress);
				progress += Time.deltaTime;
				yield return null;
			}

			ResetDrop ();
		}

		AnimStop ();
	}

	private IEnumerator AnimPulse () {
		while ( Data.GotDrop () ) {
			yield return new WaitForSeconds (UnityEngine.Random.Range (1.5f, 3.0f));

			if ( ! GetDrop () ) {
				break;
			}

			float progress = 0;

			while ( progress < 1 ) {
				if ( trans == null ) {
					break;
				}

				// Scale peaks at 1.1 times the saved scale at progress 0.5 and returns to it at 1.
				trans.localScale = scale * ( 1 + 0.1f * Mathf.Sin (Mathf.PI * progress) );
				progress += Time.deltaTime;
				yield return null;
			}

			ResetDrop ();
		}

		AnimStop ();
	}
}

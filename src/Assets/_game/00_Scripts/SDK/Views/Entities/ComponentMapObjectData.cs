/*
 * Per-entity map data that bridges to the MapObject on the entity's view. It caches draggability,
 * node-availability logic and clickability, and pushes them onto mapObject while it is bound, from
 * OnViewEnable until OnViewDisable clears it. Clickability is resolved from votes kept per owner.
 * On select it checks clickability, whose entity it is and a global veto, then pumps the object.
 * The click is then offered to OnSelectFirst handlers by priority and, for the current player's
 * entity, to the linked windows. OnSelectSecond is raised when either one takes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK.GUI;
using Pathfinding;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	[RequireComponent(typeof(MapObject))]
	public class ComponentMapObjectData : ComponentDataBase<ComponentMapObject, ComponentMapObjectSettings>
	{
		private struct ClickableVote
		{
			public object Owner;
			public bool Clickable;
			public int Priority;
		}

		[NonSerialized]
		public MapObject mapObject;

		public Vector3 CustomMapSize;
		public bool IsDynamic;
		public bool AllowOtherPlayerClicks;

		public Func<bool, bool> OnSelectFirst;
		public event Action<bool> OnSelectSecond;

		private MapObject.Type? objectType;
		private bool isDraggable = true;
		private Func<MapObject, EntityData, GraphNode, bool> isNodeAvailable;
		private readonly List<ClickableVote> votes = new List<ClickableVote>();

		public Vector3 MapSize
		{
			// A zero CustomMapSize means none is set, so the settings' WorldSize applies.
			get { return CustomMapSize != Vector3.zero ? CustomMapSize : Settings.WorldSize; }
		}

		public MapObject.Type ObjectType
		{
			// Falls back to the settings' type until a value is assigned.
			get { return objectType ?? Settings.ObjectType; }
			set { objectType = value; }
		}

		public bool Storeable
		{
			get { return Settings.Storeable; }
		}

		public bool IsDraggable
		{
			get { return isDraggable; }
			set
			{
				isDraggable = value;
				if (mapObject != null)
				{
					mapObject.Draggable = value;
				}
			}
		}

		public Func<MapObject, EntityData, GraphNode, bool> IsNodeAvailable
		{
			get { return isNodeAvailable; }
			set
			{
				isNodeAvailable = value;
				if (mapObject != null)
				{
					mapObject.NodeIsAvailable = value;
				}
			}
		}

		public bool IsClickable
		{
			get
			{
				// The highest priority wins, and because of >= the later vote wins a tie; with no
				// votes the object is clickable. Votes (A,false,0),(B,true,0) give true; adding
				// (C,false,5) gives false.
				bool result = true;
				int priority = int.MinValue;
				foreach (var vote in votes)
				{
					if (vote.Priority >= priority)
					{
						priority = vote.Priority;
						result = vote.Clickable;
					}
				}
				return result;
			}
		}

		public void IsClickableSet(object _owner, bool _clickable = true, int onSelectPriority = 0)
		{
			// Each owner keeps at most one vote; setting it again replaces the old vote and moves
			// it to the end, which decides ties.
			votes.RemoveAll(t => t.Owner == _owner);
			votes.Add(new ClickableVote { Owner = _owner, Clickable = _clickable, Priority = onSelectPriority });
			if (mapObject != null)
			{
				mapObject.IsClickable = IsClickable;
			}
		}

		public void IsClickableReset(object _owner)
		{
			votes.RemoveAll(t => t.Owner == _owner);
			if (mapObject != null)
			{
				mapObject.IsClickable = IsClickable;
			}
		}

		private int GetPriority(object _owner)
		{
			int index = votes.FindIndex(t => t.Owner == _owner);
			// Owners without a vote count as priority 0, the same as the default vote priority.
			return index < 0 ? 0 : votes[index].Priority;
		}

		protected override void OnInit()
		{
			if (Settings.Data != null)
			{
				isNodeAvailable = Settings.GetDragLogic();
			}
		}

		public override void OnViewEnable(EntityView _viewObject)
		{
			base.OnViewEnable(_viewObject);

			// Binding copies the drag, node and click values that were cached while no view
			// existed.
			mapObject = GetComponent<MapObject>();
			mapObject.data = this;
			mapObject.Draggable = isDraggable;
			mapObject.NodeIsAvailable = isNodeAvailable;
			mapObject.Init();
			mapObject.IsClickable = IsClickable;
		}

		public override void OnViewDisable()
		{
			mapObject = null;
			base.OnViewDisable();
		}

		public void OnObjectSelect()
		{
			if (!IsClickable)
			{
				return;
			}

			bool isSelf = Entity.Player.IsCurrent();
			if (!isSelf && !AllowOtherPlayerClicks)
			{
				return;
			}

			// The global onMapObjectSelect hook vetoes the selection by returning false.
			if (mapObject != null && MapObject.onMapObjectSelect != null && !MapObject.onMapObjectSelect(mapObject))
			{
				return;
			}

			Pump();

			// OpenWindow runs only for the current player's own entity, and only when no first
			// handler took the click.
			if (SelectFirst(isSelf) || isSelf && OpenWindow())
			{
				if (OnSelectSecond != null)
				{
					OnSelectSecond(isSelf);
				}
			}
		}

		private bool SelectFirst(bool _isSelf)
		{
			if (OnSelectFirst == null)
			{
				return false;
			}

			// Handlers start newest first and are then stably sorted by the priority their Target
			// voted with, so higher vote priority goes first and ties stay newest first; the first
			// that returns true stops the rest.
			var handlers = Enumerable.Reverse(OnSelectFirst.GetInvocationList()).OrderByDescending(t => GetPriority(t.Target));
			foreach (Func<bool, bool> handler in handlers)
			{
				if (handler(_isSelf))
				{
					return true;
				}
			}
			return false;
		}

		private bool OpenWindow()
		{
			if (GUIManager.Instance == null)
			{
				return false;
			}

			// Only links for the entity's category are tried, in list order, and the first window
			// that opens ends the search.
			foreach (var link in Owner.Windows)
			{
				if (link.Category != Entity.EntityData.Category)
				{
					continue;
				}
				var window = GUIManager.Instance.GetWindow(link.Window);
				if (window != null && window.Open(Entity))
				{
					return true;
				}
			}
			return false;
		}

		public void Pump()
		{
			if (mapObject != null)
			{
				mapObject.Pump();
			}
		}

		public void StartDisney()
		{
			if (mapObject != null)
			{
				mapObject.StartDisney();
			}
		}

		public void StopDisney()
		{
			if (mapObject != null)
			{
				mapObject.StopDisney();
			}
		}
	}
}

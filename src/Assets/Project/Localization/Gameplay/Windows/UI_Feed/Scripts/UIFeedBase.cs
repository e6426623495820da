/*
 * Runs a feed window bound to one or more target entities, with abstract hooks that subclasses
 * fill in. OnOpen subscribes to recipe drag events, can zoom the camera in, and then calls Init
 * with the entity passed to Open. Init subscribes to each target's job queue events and rebuilds
 * the item icons from the FeedUIResult that SetUIInfo fills in. When there are at least two
 * targets, Init can also draw a smoothed line through nearby targets. While a recipe item is
 * dragged, a coroutine passes the object under the pointer to DragHandle on every frame, and any
 * entity added through AddInCollectedItem makes the window close when the drag ends. OnClose
 * undoes every subscription, clears the purchase queue and restores the zoom.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.SocialPlatforms;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Input = Mimenia.SDK.Input;

public abstract class UIFeedBase : WindowBase, ITargetedWindow {
	#region fields
	/// <summary>
	/// Pool of item elements. Element 0 holds the basket or the first recipe item, and
	/// GetItemObject scans it from index 0.
	/// </summary>
	[SerializeField] protected GroupLayoutPool RecieptItems;
	
	[SerializeField] GameObject smallBgGameObject;
	[SerializeField] Animator arrowAnimator;
	[SerializeField] protected UIUpgradeButton upgradeButton;
	[Tooltip("Сбор по тапу")] public bool CollectInTap;
	[Tooltip("Перемещение камеры на связаный объект")] public bool MoveCamera;
	[Tooltip("Приближение при открытии/возврат при закрытии")] public bool AutoZoomIn;
	[Tooltip("Отдаление при свайпе по нексольким объектам")] public bool UseSwipeZoom;
	[SerializeField] List<CustomEntityIcon> customIcons = new List<CustomEntityIcon>();
	
	/// <summary>
	/// Entities already handled during the current drag. ReciepeDragStart clears it, and so do both
	/// production events.
	/// </summary>
	protected List<EntityBase> CollectedItem = new List<EntityBase>();
	/// <summary>
	/// A value of -1 means there is no swipe zoom to undo. Swiped stores the previous zoom here,
	/// and ReciepeDragEnd restores it and resets the value to -1.
	/// </summary>
	protected float lastZoom = -1;
	public LineRenderer LineDrawer;
	
	[SerializeField]
	[Tooltip("Бабл, отображающий над сущностями, добавлеными в очередь на докупку")]
	IconBubble loadBubble;
	
	/// <summary>
	/// After three successful DragHandle hits in one drag, the camera zooms out once to the Swipe
	/// level.
	/// </summary>
	const int SwipeCountBeforeZoom = 3;
	/// <summary>
	/// Caps how many positions go into the line before smoothing.
	/// </summary>
	const int SwipeLineMaxEntities = 5;
	
	/// <summary>
	/// Set by AddInCollectedItem and reset only in OnClose. While it is true, the end of a drag
	/// closes the window.
	/// </summary>
	bool isCollected;

	#endregion

	//-------------really important-------------------
	/// <summary>
	/// CurrenOpenWindow
	/// </summary>
	public static UIFeedBase CurrentFeedWindow;

	/// <summary>
	/// Filled by SetTargets. Element 0 is the primary target, and targetJobs is built to match it
	/// index for index.
	/// </summary>
	protected EntityBase[] targets;

	/// <summary>
	/// Set to true only if the window is in a mouse drag state.
	/// </summary>
	protected bool IsDragging = false;
	/// <summary>
	/// Counts successful hits in the current drag. Once the zoom fires it is set to int.MinValue,
	/// so it cannot reach the threshold again before the next drag start sets it back to 0.
	/// </summary>
	int swiped;
	[CanBeNull] protected List<EntityBase> startQueue;
	/// <summary>
	/// Stored by Open(EntityBase) and passed to Init from OnOpen.
	/// </summary>
	EntityBase _openTarget;
	/// <summary>
	/// Camera zoom saved in OnOpen when AutoZoomIn is set, and restored in OnClose.
	/// </summary>
	float originalZoom;
	//-----------------------------------------------

	protected abstract bool DragHandle([NotNull] GameObject _mouseObject, int _reciepeId);
	protected abstract void SetUIInfo(ref FeedUIResult _info);
	/// <summary>
	/// Возвращает дополнительную иконку для UI предмета по идентификатору сущности.
	/// </summary>
	/// <param name="_entity">Сущность, для которой запрашивается иконка.</param>
	/// <returns>Иконка или null, если не найдена.</returns>
	protected Sprite GetSawingIcon(EntityBase _entity) {
		// Matches by EntityData reference and takes the first match, so _entity must not be null.
		CustomEntityIcon sawingIcon = customIcons.Find((t) => t.Entity == _entity.EntityData);
		return sawingIcon != null ? sawingIcon.Icon : null;
	}

	public GroupLayoutPool getRecieptItems => RecieptItems;

	protected ComponentJobQueueData[] targetJobs { get; private set; }
	
	protected ComponentJobQueueData targetJob => this.targetJobs == null || this.targetJobs.Length == 0 ? null : this.targetJobs[0];

	protected EntityBase target {
		// Getter and setter both work on the whole array: the setter replaces it with a
		// one-element array.
		get { return this.targets == null || this.targets.Length == 0 ? null : this.targets[0]; }
		set { this.targets = new EntityBase[] {value}; }
	}
	//-------------------IMPORTANT----------------------

	#region constants
	public enum ItemCount: int {
		One = 1,
		Two = 2,
	}
	#endregion

	#region Properties


	#endregion
	#region services

	/// <summary>Метод ищет обьект предмета в текущей панели</summary>
	/// <param name="_item">Обьект ItemData, если нужно вернуть корзину _item == null</param>
	public static GameObject GetItemObject([CanBeNull] ItemData _item) {
		// Walks the pool elements from index 0 until getElement returns null. Every element must
		// carry a DragItemPrefab. A null item is searched for as id -1.
		if (CurrentFeedWindow == null) {
			return null;
		}
		var ch = CurrentFeedWindow.RecieptItems;
		var itemId = _item != null ? _item.id : -1;

		int i = 0;
		while (true) {
			var el = ch.getElement(i++, false);
			
			if (el == null) {
				break;
			}
			
			var dragComponent = el.GetComponent<DragItemPrefab>();
			if (dragComponent.ItemId == itemId) {
				return el.gameObject;
			}
		}

		return null;
	}

	protected void SetAxis(bool vertical) {
		this.RecieptItems.GetComponent<GridLayoutGroup>().startAxis = vertical ? GridLayoutGroup.Axis.Vertical : GridLayoutGroup.Axis.Horizontal;
	}

	protected virtual void HidePanelAndItems() {
		HidePanel();

		arrowAnimator.gameObject.SetActive(false);
		var items = GetComponentsInChildren<DragItemPrefab>();

		foreach (var item in items) {
			// Items with isDrug set are still being dragged, so they stay active and only their
			// background is hidden.
			if (!item.isDrug) {
				item.gameObject.SetActive(false);
			}
			else {
				item.ActiveBG(false);
			}
		}
	}

	protected void ShowPanel() {
		// Resets the background and upgrade button first, then shows the arrow and the small
		// background again.
		HidePanel();

		arrowAnimator.gameObject.SetActive(true);
		this.StartAnim();
		smallBgGameObject.SetActive(true);
	}

	protected void HidePanel() {
		smallBgGameObject.SetActive(false);
		if (this.upgradeButton != null) {
			this.upgradeButton.gameObject.SetActive(false);
		}
	}

	protected bool IsInCollectedItem(EntityBase entity) {
		return CollectedItem.Contains(entity);
	}

	protected void AddInCollectedItem(EntityBase addedEntity) {
		// Setting isCollected here is what makes ReciepeDragEnd close the window.
		this.CollectedItem.AddOnce(addedEntity);
		this.isCollected = true;
	}
	#endregion
	#region mono

	protected virtual void ReciepeDragStart(int _reciepeId) {
		IsDragging = true;
		swiped = 0;
		CollectedItem.Clear();

		// The coroutine is started only while the object is active, because Unity cannot run
		// coroutines on an inactive object.
		if (this.gameObject.activeSelf) {
			this.StartCoroutine(DragHandlerRoutine(_reciepeId));
		}
	}

	/// <summary>
	/// Subclasses return true to test every object under the pointer instead of only the first.
	/// </summary>
	protected virtual bool UseMultiraycast() { return false; }

	void Swiped() {
		if (UseSwipeZoom) {
			swiped++;
			if (swiped >= SwipeCountBeforeZoom) {
				swiped = int.MinValue;
				// Zooms out only if the camera is currently closer than the Swipe level, and saves
				// the old zoom in lastZoom so it can be restored.
				if (GameCamera.instance.zoom < GameCamera.instance.GetZoomValue(GameCamera.ZoomLevel.Swipe)) {
					lastZoom = GameCamera.instance.zoom;
					GameCamera.instance.Zoom(GameCamera.ZoomLevel.Swipe);
				}
			}
		}
	}

	IEnumerator DragHandlerRoutine(int _reciepeId) {
		// Runs once per frame while the primary button is held and stops when it is released. Each
		// call to DragHandle that returns true counts as a swipe.
		while (Input.GetMouseButton(0)) {
			if (UseMultiraycast()) {
				var objs = GameCamera.instance.GetScreenPointObjects();
				for (var i = objs.Length-1; i >= 0; i--) {
					if (DragHandle(objs[i], _reciepeId)) {
						Swiped();
					}
				}
			}
			else {
				var obj = GameCamera.instance.GetScreenPointObject();
				if (obj != null && DragHandle(obj, _reciepeId)) {
					Swiped();
				}
			}
			yield return null;
		}
	}

	protected virtual void ReciepeDragEnd() {
		IsDragging = false;
		// Restores the zoom only if Swiped changed it. The window then closes only if something
		// was collected during the drag.
		if (this.lastZoom >= 0) {
			GameCamera.instance.Zoom(this.lastZoom);
			this.lastZoom = -1;
		}
		if (isCollected) {
			this.Close(false);
		}
	}
	#endregion

	/// <summary>
	/// Добавление сущности в список докупки
	/// </summary>
	/// <param name="_prod">Сущность</param>
	/// <param name="_icon">Иконка, отображаемая бабле</param>
	protected void StartQueueAdd(EntityBase _prod, Sprite _icon) {
		// The list is created lazily, and List.Add keeps duplicates.
		if (startQueue == null) {
			startQueue = new List<EntityBase>();
		}
		startQueue.Add(_prod);
		if (loadBubble == null) {
			return;
		}
		// The bubble is shown under the key "start" on the entity's BubbleNode, the same key
		// StartQueueClear hides.
		var bubble = (IconBubble)loadBubble.gameObject.BPrefab();
		bubble.Set(_icon, null, false);
		Bubbles.ShowCustom(_prod.BubbleNode, "start", bubble);
	}

	protected void StartQueueClear() {
		if (startQueue == null) {
			return;
		}
		// Bubbles are hidden only when loadBubble is set, because StartQueueAdd shows them only in
		// that case.
		if (loadBubble != null) {
			foreach (var p in startQueue) {
				Bubbles.Hide(p.BubbleNode, "start");
			}
		}
		startQueue = null;
	}

	protected void StartQueueJobStart(int _recipeId) {
		if (startQueue == null || startQueue.Count < 1 || _recipeId < 0) {
			return;
		}
		// Keeps a local reference so the payment callback still sees the queued entities after
		// StartQueueClear sets the field to null.
		var sq = startQueue;
		var items = new List<Item>(4);
		// Every queued entity must have job queue data and a recipe for _recipeId. The components
		// of all those recipes go into one list that is paid for once.
		foreach (var entity in sq) {
			var jobQueue = entity.GetData<ComponentJobQueueData>();

			var recipe = jobQueue.Settings.GetRecipe(_recipeId);
			PlayerItems.AddItemsToListWithoutDuplicates(recipe.Components,items);
		}
		Payment.Pay(
			items,
			StatisticTag.SouthCountry,
			() => {
				foreach (var entity in sq) {
					// Jobs are added only after the payment succeeds, one job per queued entity.
					entity.GetData<ComponentJobQueueData>().AddJob(ItemDatabase.instance[_recipeId]);
				}
			},
			null,
			sq[0].ViewGameObject
		);
	}

	/// <summary>
	/// Local offsets for the item icons. Any count other than One gets the two-slot layout.
	/// </summary>
	public static Vector3[] GetPosition(ItemCount count) {
		switch (count) {
			case ItemCount.One:
				return new [] {
					new Vector3(45, 5, 0)
				};
			default:
				
					return new Vector3[] {
					new Vector3(40, 45, 0), new Vector3(0, -60, 0),
				};
		}
	}

	/// <summary>
	/// Subclasses can override this to set several targets at once.
	/// </summary>
	protected virtual void SetTargets(EntityBase _entity) {
		this.target = _entity;
	}

	public void Init(EntityBase _entity) {
		// Unsubscribes first, because the previous targetJobs still hold event handlers.
		Unsubscribe();

		this.targets = null;
		this.targetJobs = null;
		if (_entity == null) {
			this.Close();
			return;
		}

		SetTargets(_entity);

		if (targets != null) {
			this.targetJobs = new ComponentJobQueueData[targets.Length];
			// Entries are null for targets without job queue data, and both loops skip those
			// entries.
			for (var i = targets.Length-1; i >= 0; i--) {
				targetJobs[i] = targets[i].GetData<ComponentJobQueueData>();
			}
			foreach (var queueData in targetJobs) {
				if (queueData == null) {
					continue;
				}
				queueData.OnProduceBegin += OnProduceBegin;
				queueData.OnProduceFinish += OnProduceEnd;
			}
		}

		UpdateUI();
		AfterInit();

		// Computed before CollectInTap claims any drops, so it reflects the state at the time the
		// window opened.
		var produced = this.targetJob != null && this.targetJob.GotDrop();
		
		if (this.CollectInTap) {
			
			var producer = this.target as EntityProducer;
			if (producer != null) {
				producer.TryCollect();
			}
			else if (this.targetJob != null){
				this.targetJob.ClaimDropAll(true);
			}
		}

		// Any camera scroll closes the window.
		GameCamera.OnScrollBegin += OnScrollBegin;

		//Выход из метода, если нет нужных условий для отображения линии между элементами
		if (this.LineDrawer == null || targets == null || targets.Length < 2) {
			return;
		}

		//Формирование списка таргетов для отображения линии между элементами
		var validPath = new List<EntityBase>(targets.Length);

		// If the primary target had a drop, the path goes through targets that also have drops.
		// Otherwise it goes through targets with no job.
		foreach (var jobQueueData in targetJobs) {
			if (jobQueueData == null) {
				continue;
			}
			if (produced && jobQueueData.GotDrop()) {//если выдали из производства, то линия от сборщика ресурса в домик
				validPath.Add(jobQueueData.Entity);
				continue;
			}
			if (!produced && !jobQueueData.GotJob()) {//добавление элементов без работы
				validPath.Add(jobQueueData.Entity);
			}
		}
		// Closes the window when no target qualifies. A single qualifying target gets no line.
		if (validPath.Count == 0) {
			this.Close();
			return;
		}
		if (validPath.Count < 2) {
			return;
		}
		//собираем линию от текущего объекта до других, чтобы они ло лежали, отдаляясь от текущего объекта
		//линия на круг не имеет смысла, т.к. в среднем круг большой и будет возвращаться в исходную точку
		var outputPath = new List<EntityBase>(validPath.Count);
		// The path always starts at the primary target. Removing it from validPath does nothing if
		// it is not in the list.
		outputPath.Add(this.target);
		validPath.Remove(this.target);
		
		EntityBase lastEntity = null;
		// Greedy path: each step picks the candidate with the lowest score, which is its distance
		// plus 25 times the cosine between the direction back to the previous point and the
		// direction to the candidate. For example, two candidates 10 units away, one straight back
		// and one straight ahead, score 35 and -15, so the path keeps moving away from the start.
		// The loop ends when validPath is empty.
		while (true) {
			var outEntity = outputPath.Last();
			var beginPos = outEntity.ViewObjectWorldPosition;
			var minDist = float.MaxValue;
			var sourceAngle = lastEntity != null ? (lastEntity.ViewObjectWorldPosition - beginPos).normalized : Vector3.zero;
			EntityBase toRemove = null;
			foreach (var entity in validPath) {
				var ePos = entity.ViewObjectWorldPosition;
				var vecNoneNorm = ePos - beginPos;
				var dist = vecNoneNorm.magnitude;
				
				var distance = dist + (lastEntity != null ? Vector3.Dot(sourceAngle, vecNoneNorm / dist) * 25 : 0);
				if (distance < minDist) {
					toRemove = entity;
					minDist = distance;
				}
			}
			
			if (toRemove == null) {
				break;
			}
			
			lastEntity = outEntity;
			validPath.Remove(toRemove);
			outputPath.Add(toRemove);
		}
		
		// A point is skipped when its squared distance from the first point reaches DRAW_RADIUS.
		// At zoom 2 the limit is 800, about 28.3 units. At most five points are kept.
		var DRAW_RADIUS = 400f * GameCamera.instance.zoom;
		
		var firstTarget = outputPath.First();
		var mainPos = firstTarget.ViewObjectWorldPosition;
		int addedSum = 0;
		var resultPositions = new List<Vector3>(outputPath.Count);
		
		foreach (var entity in outputPath) {
			var pos = entity.ViewObjectWorldPosition;
			var sqrDist = (pos - mainPos).sqrMagnitude;
			if (sqrDist >= DRAW_RADIUS) {
				continue;
			}
			if (addedSum >= SwipeLineMaxEntities) {
				break;
			}
			resultPositions.Add(pos);
			addedSum++;
		}

		resultPositions = SmoothBezier(resultPositions);

		// Moves each point two units toward the main camera along its forward axis.
		var delta = Camera.main.transform.forward * 2;

		int drawInc = 0;
		LineDrawer.positionCount = resultPositions.Count;
		for (int i = 0; i < resultPositions.Count; i++) {
			LineDrawer.SetPosition(drawInc++, resultPositions[i] - delta);
		}
		LineDrawer.enabled = true;
		this.gameObject.SetActive(true);

		// Started by name so that StopCoroutine("DrawerShow") in OnClose can stop it.
		StartCoroutine("DrawerShow");
	}

	/// <summary>
	/// Paths of two points or fewer are returned as the same list. Otherwise each segment adds
	/// 2^_subdivisions samples of a cubic Bezier curve, and the final point is added at the end.
	/// For example, 3 points with 3 subdivisions give 2×8+1 = 17 points. The result list is claimed
	/// from Pathfinding's ListPool.
	/// </summary>
	public static List<Vector3> SmoothBezier(List<Vector3> _path, float _bezierTangentLength = 0.5f, int _subdivisions = 3) {
		if (_path.Count <= 2) {
			return _path;
		}
		if (_subdivisions < 0) {
			_subdivisions = 0;
		}
		var pow2 = 1 << _subdivisions;

		var ret = Pathfinding.Util.ListPool<Vector3>.Claim();
		for (int i = 0; i < _path.Count-1; i++) {
			Vector3 posBefore;
			if (i == 0) {
				// The endpoints use one-sided differences. Inner points use the vector from the
				// previous point to the next one.
				posBefore = (_path[i+1]-_path[i]);
			} else {
				posBefore = (_path[i+1]-_path[i-1]);
			}
			
			Vector3 posAfter;
			if (i >= _path.Count - 2) {
				posAfter = (_path[i] - _path[i+1]);
			} else {
				posAfter = (_path[i] - _path[i+2]);
			}

			posBefore *= _bezierTangentLength;
			posAfter *= _bezierTangentLength;

			var pointA = _path[i];
			var pointB = pointA + posBefore;
			var pointD = _path[i+1];
			var pointC = pointD + posAfter;

			for (int p = 0; p < pow2; p++) {
				// Samples t = 0, 1/8, … 7/8 and leaves out t = 1, because the next segment starts
				// at that point.
				ret.Add(Pathfinding.AstarMath.CubicBezier(pointA, pointB, pointC, pointD, p/(float)pow2));
			}
		}

		ret.Add(_path[_path.Count-1]);
		return ret;
	}
	
	IEnumerator DrawerShow() {

		Material mat = this.LineDrawer.material;

		mat.mainTextureScale = Vector2.zero;
		mat.mainTextureOffset = Vector2.zero;
		// After a 0.2 s delay, the x scale falls from 1000 to 1 over about 2 s, then shrinks from
		// 1 to 0 over about 0.67 s. This repeats until OnClose stops the coroutine.
		yield return new WaitForSeconds(0.2f);
		while (true) {
			var t = 0.001f;
			while (t < 1) {
				t = Mathf.Min(1, t + Time.deltaTime * 0.5f);
				mat.mainTextureScale = new Vector2(1f/t, 1);
				yield return null;
			}

			t = 1;
			while (t > 0) {
				t = Mathf.Max(0, t - Time.deltaTime*1.5f);
				mat.mainTextureScale = new Vector2(t, 1);
				yield return null;
			}

		}
	}

	void OnScrollBegin() {
		this.Close();
	}

	/// <summary>
	/// переопределяется, для выполнения дополнительной логики после инициализации Init
	/// </summary>
	protected virtual void AfterInit() {
	}
	
	protected virtual void OnProduceBegin(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob) {
		CollectedItem.Clear();
	}
	
	protected virtual void OnProduceEnd(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob) {
		CollectedItem.Clear();
	}
	
	/// <summary>
	/// Clears the pool and asks the subclass to fill the result. Null fields leave their part
	/// hidden.
	/// </summary>
	protected virtual void UpdateUI(bool _noclose = false) {
		RecieptItems.Clear();

		FeedUIResult info = new FeedUIResult();
		SetUIInfo(ref info);
		if (info.HarvestSprite != null) {
			InitBasket(info.HarvestSprite);
		}
		if (info.Receipes != null) {
			InitReciept(info.Receipes);
		}

		if (this.upgradeButton != null) {
			var upgradeButtonTarget = info.UpgradeButtonTarget;
			if (upgradeButtonTarget != null && upgradeButtonTarget.Settings.AllowUpgrades) {
				this.upgradeButton.gameObject.SetActive(true);
				this.upgradeButton.Init(upgradeButtonTarget, this);
			} else {
				this.upgradeButton.gameObject.SetActive(false);
			}
		}

		// Closes when there is nothing to show, unless _noclose is set.
		if (!_noclose && info.HarvestSprite == null && info.Receipes == null) {
			Close();
		}

		if (info.ProgressbarTargets != null) {
			var progressbarElement = GetElement<UIProgressInterface>();
			// When this window is already open, the progress bar is opened with Popup and
			// Secondary added for that call only, and its own settings are restored afterwards.
			if (IsOpened) {
				var settings = progressbarElement.Settings;
				progressbarElement.Settings = settings | WindowSettings.Popup | WindowSettings.Secondary;
				progressbarElement.Open(info.ProgressbarTargets);
				progressbarElement.Settings = settings;
			}
			else {
				progressbarElement.Open(info.ProgressbarTargets);
			}
		}
	}

	protected virtual void InitReciept(List<ItemCraftData> _reciept) {
		var inc = -1;
		// The two-slot layout is used for more than one recipe. Items beyond the second keep the
		// pool's positions.
		var itemPositions = _reciept.Count > 1 ? GetPosition(ItemCount.Two) : GetPosition(ItemCount.One);

		foreach (var itemCraftData in _reciept) {
			var drag = this.RecieptItems.getElement(++inc).GetComponent<DragItemPrefab>();

			// A custom icon for the target replaces the item icon on every recipe item. target
			// must not be null.
			var sprite = this.GetSawingIcon(this.target) ?? itemCraftData.Item.Data.icon;
			
			var entityCat = this.target.EntityData.Category;
			drag.Init(sprite, entityCat, null, true, itemCraftData.Item.id);
			if (inc < itemPositions.Length) {
				drag.transform.localPosition = itemPositions[inc];
			}

		}

	}
	
	protected virtual void InitBasket(Sprite _spr) {
		// The basket uses pool element 0 as a SowItemPrefab in the single-item position.
		var drag = this.RecieptItems.getElement(0).GetComponent<SowItemPrefab>();
		drag.transform.localPosition = GetPosition(ItemCount.One)[0];
		
		var entity = this.target.EntityData.Category;
		drag.Init(_spr, entity, true);
	}

	void Unsubscribe() {
		if (targetJobs == null) {
			return;
		}
		foreach (var queueData in targetJobs) {
			if (queueData == null) {
				continue;
			}

			queueData.OnProduceBegin -= OnProduceBegin;
			queueData.OnProduceFinish -= OnProduceEnd;
		}

	}
	#region WindowBase

	public override bool Open(EntityBase _entity) {
		// Init runs later, in OnOpen, with this stored entity.
		this._openTarget = _entity;

		return this.Open();
	}
	public override void OnOpen() {
			CurrentFeedWindow = this;
			// Removing the handlers before adding them keeps a repeated OnOpen from subscribing
			// twice.
			UIEventManager.onReciepeDragStart -= ReciepeDragStart;
			UIEventManager.onReciepeDragEnd -= ReciepeDragEnd;

			// Начало драга элемента
			UIEventManager.onReciepeDragStart += ReciepeDragStart;
			// Окончание драга элемента.
			UIEventManager.onReciepeDragEnd += ReciepeDragEnd;
			if (AutoZoomIn) {
				this.originalZoom = GameCamera.instance.zoom;
				GameCamera.instance.Zoom(GameCamera.ZoomLevel.Close);
			}
		this.Init(this._openTarget);
	}

	public override void OnClose() {
		if (this.LineDrawer != null) {
			this.LineDrawer.enabled = false;
			StopCoroutine("DrawerShow");
		}
		var drags = GetComponentsInChildren<DragItemPrefab>();
		foreach (var dragItemPrefab in drags) {
			if (!dragItemPrefab.isDrug) {
				dragItemPrefab.gameObject.SetActive(false);
			}
			else {
				// Items still being dragged have their drag ended instead of being deactivated.
				dragItemPrefab.OnEndDrag(null);
			}
		}
		this.isCollected = false;
		StartQueueClear();
		GetElement<UIProgressInterface>().Close(false);
		CurrentFeedWindow = null;
		GameCamera.OnScrollBegin -= OnScrollBegin;
		UIEventManager.onReciepeDragStart -= ReciepeDragStart;
		UIEventManager.onReciepeDragEnd -= ReciepeDragEnd;
		// Fires after this window has removed its own handlers, so other listeners get a drag end
		// but ReciepeDragEnd here does not run.
		UIEventManager.onReciepeDragEnd?.Invoke();
		Unsubscribe();
		if (AutoZoomIn) {
			var zm = this.originalZoom;
			// The zoom is restored through GUIManager's queue, using the value captured at close
			// time.
			GUIManager.Instance.CallInQueue(typeof(UIFeedBase), false, () => {
				GameCamera.instance.Zoom(zm);
			});
		}
	}
	#endregion


	#region Animations
	/// <summary>
	/// Seconds between replays of the arrow's "Start" state.
	/// </summary>
	public float animDelay = 8.0f;
	
	Coroutine arrowAnim;

	protected void StartAnim() {
		if (arrowAnimator == null) {
			return;
		}
		arrowAnimator.CrossFade("Start",0);
		// Stops any running loop first, so only one UpdateAnimation coroutine runs at a time.
		Extensions.StopCoroutine(this, ref arrowAnim);
		this.gameObject.SetActive(true);
		this.arrowAnim = StartCoroutine(this.UpdateAnimation());
	}

	IEnumerator UpdateAnimation() {
		while (true) {
			yield return new WaitForSeconds(animDelay);
			arrowAnimator.CrossFade("Start", 0.0f);
		}
	}
	
	#endregion

	[System.Serializable]
	class CustomEntityIcon {
		public EntityData Entity;
		public Sprite Icon;

		public CustomEntityIcon(EntityData _entity, Sprite _icon) {
			Entity = _entity;
			Icon = _icon;
		}
	}

	/// <summary>
	/// Filled by the subclass in SetUIInfo and read by UpdateUI.
	/// </summary>
	protected class FeedUIResult {
		[CanBeNull] public Sprite HarvestSprite;
		[CanBeNull] public List<ItemCraftData> Receipes;
		[CanBeNull] public ComponentJobQueueData[] ProgressbarTargets;
		[CanBeNull] public ComponentJobQueueData UpgradeButtonTarget;
	}

	/// <summary>
	/// Returns the live array, so changes to it affect this window.
	/// </summary>
	public EntityBase[] GetTargets() {
		return this.targets;
	}
}

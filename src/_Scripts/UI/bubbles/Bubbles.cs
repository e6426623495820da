using Mimenia.SDK;
using Mimenia.SDK.Items;
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Делает одну или несколько иконок с бабблами или только одну с бабблами.
/// Также возможно использовать анимированный прогресс бар с иконкой и без.
/// Через этот класс можно сделать группу бабблов или прогресс.
/// </summary>
[ExecuteInEditMode]
public class Bubbles : MonoBehaviour
{
	/// <summary>
	/// Параметры для позиционирования группы бабблов.
	/// </summary>
	private const float bubbleRadius = 3f;
	/// <summary>
	/// Angle in radians between neighbouring bubbles in a group.
	/// </summary>
	private const float bubbleSpacing = 0.34906587f; //20 degrees

	/// <summary>
	/// Every static shortcut reads instance, so it points at the most recently constructed Bubbles
	/// component.
	/// </summary>
	public Bubbles() { instance = this; }

	[Header("Prefabs")]
	// bubbles
	[Tooltip("Префаб типа IconBubble, содержащий иконку внутри кнопки")]
	public Transform BubbleIconPrefab;
	[Tooltip("Префаб типа ProgressBubble, содержащий прогрессбар")]
	public Transform BubbleProgressPrefab;
	[Tooltip("Префаб типа IconBubble, содержащий иконку в качестве кнопки")]
	public Transform BubbleCustomButtonPrefab;
	[Tooltip("Префаб типа CoinsBubble, содержащий анимацию вращающейся монетки")]
	public Transform CoinBubblePrefab;
	[Tooltip("Префаб типа CoinsBubble, содержащий анимацию вращающейся коробки")]
	public Transform GoodsBubblePrefab;
	[Tooltip("Префаб типа CoinsBubble, содержащий анимацию Zzz")]
	public Transform ZzzBubblePrefab;
	[Tooltip("Префаб со смайлом моба")]
	public Transform BubbleSmile;
	[Tooltip("Префаб со свечением")]
	public Transform BubbleShinePrefab;
	[Tooltip("Префаб с текстом")]
	public Transform BubbleText;
	[Tooltip("Префаб с картинкой и значением бонуса")]
	public Transform BubbleItem;
	[Tooltip("Префаб с рецептом")]
	public Transform BubbleReceipt;

	[Tooltip("Префаб хинт")]
	public Transform BubbleHint;

	[Tooltip("Префаб с дропом производства")]
	public Transform BubbleDropPrefab;
	[Tooltip("Префаб часов")]
	public Transform BubbleClock;
	[Tooltip("Префаб часов")]
	public Transform BubbleIconCount;
	[Tooltip("Бабл для животных")]
	public Transform AnimalBubble;


	/// <summary>
	/// Indexed by the Icons enum value in GetSprite, so entries must follow the enum order.
	/// </summary>
	[HideInInspector] public Sprite[] Icons = new Sprite[0];

	#region Shortcuts
	public static Bubble BClock()
	{
		return MakeBubble<Bubble>(instance.BubbleClock);
	}
	/// <summary>
	/// The icon's sprite and the item count are set from _requestedItem.
	/// </summary>
	public static IconCountBubble BIconCount(Item _requestedItem, Action _onClick = null)
	{
		IconCountBubble _bubble = MakeBubble<IconCountBubble>(instance.BubbleIconCount);
		_bubble.Set(_requestedItem, _onClick);
		return _bubble;
	}
	public static HouseHintBubble BHint(EntityView entity)
	{
		// Set wires the hint to camera drag events, so the bubble hides itself once a drag ends.
		HouseHintBubble _bubble = MakeBubble<HouseHintBubble>(instance.BubbleHint);
		_bubble.Set(entity);
		return _bubble;
	}
	public static TextBubble BItem(float bonus, Icons icon)
	{
		var _bubble = MakeBubble<ItemBubble>(instance.BubbleItem);
		_bubble.Set(bonus, icon.GetSprite());
		return _bubble;
	}
	public static TextBubble BItem(int count, Sprite sprite)
	{
		var _bubble = MakeBubble<ItemBubble>(instance.BubbleItem);
		_bubble.SetReciept(count, sprite);
		return _bubble;
	}
	public static TextBubble BReceipt(int count,Sprite coin,Sprite drop)
	{
		var _bubble = MakeBubble<ReceiptBubble>(instance.BubbleReceipt);
		_bubble.Set(count, coin, drop);
		return _bubble;
	}
	public static TextBubble BText(float bonus)
	{
		var _bubble = MakeBubble<TextBubble>(instance.BubbleText);
		_bubble.Set(bonus);
		return _bubble;
	}
	/// <summary>
	/// Создает иконку монетки, которая вращается через аниматор.
	/// </summary>
	public static CoinsBubble BCoin()
	{
		var _bubble = MakeBubble<CoinsBubble>(instance.CoinBubblePrefab);
		return _bubble;
	}
	/// <summary>
	/// Создает иконку коробки, которая вращается через аниматор.
	/// </summary>
	public static CoinsBubble BGood()
	{
		var _bubble = MakeBubble<CoinsBubble>(instance.GoodsBubblePrefab);
		return _bubble;
	}
	public static BubbleButton BZzz()
	{
		var _bubble = MakeBubble<BubbleButton>(instance.ZzzBubblePrefab);
		return _bubble;
	}

	/// <summary>
	/// Создает иконку, которая вращается через аниматор.
	/// </summary>
	public static IconBubble BIcon(Sprite _icon = null, Action _onClick = null, bool _useAnimation = false)
	{
		var _bubble = MakeBubble<IconBubble>(instance.BubbleIconPrefab);
		_bubble.Set(_icon, _onClick, _useAnimation);
		return _bubble;
	}

	/// <summary>
	/// Unlike the other shortcuts, this returns null instead of failing when the prefab or
	/// component is missing.
	/// </summary>
	public static IconBubble BDrop(Sprite _icon = null, Action _onClick = null)
	{
		var _bubble = MakeBubble<IconBubble>(instance.BubbleDropPrefab);
        if (_bubble == null)
            return null;
		_bubble.Set(_icon, _onClick, false);

        // for animation of spawning
        Animator animator = _bubble.GetComponent<Animator>();
		if (animator != null)
		{
			// Jumps straight to the "start" state with no blend. The "on" state follows after the
			// delay below.
			animator.CrossFade("start", 0f);
			// The coroutine runs on the bubble, so it stops if the bubble is destroyed or
			// deactivated before the delay ends.
			_bubble.StartCoroutine(StartAnimation(animator, "on"));
		}

		return _bubble;
	}

	private static IEnumerator StartAnimation(Animator animator, string animationName)
	{
		// A random 0 to 1 s delay keeps several drop bubbles from popping in at the same moment.
		yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 1f));
		animator.CrossFade(animationName, 0f);
	}

	/// <summary>
	/// Создает иконку, которая вращается через аниматор.
	/// </summary>
	public static IconBubble BIcon(Icons _icon = global::Icons.noone, Action _onClick = null)
	{
		return BIcon(GetSprite(_icon), _onClick);
	}

	/// <summary>
	/// Создает анимированный прогресс-бар.
	/// </summary>
	public static ProgressBubble BProgress(Sprite _icon, float _progress = 0f)
	{

		var _bubble = MakeBubble<ProgressBubble>(instance.BubbleProgressPrefab);
		_bubble.Set(_progress, _icon);
		return _bubble;
	}

	/// <summary>
	/// Создает анимированный прогресс-бар.
	/// </summary>
	public static ProgressBubble BProgress(Icons _icon = global::Icons.noone, float _progress = 0f)
	{
		return BProgress(GetSprite(_icon), _progress);
	}

	/// <summary>
	/// Создает анимированный прогресс-бар и автоматичски назначает обработчку на его обновление.
	/// </summary>
	public static ProgressBubble BProgress(Sprite _icon, ref Action<float> _onProgressUpdate)
	{
		var _bubble = BProgress(_icon);
		// Nothing here unsubscribes this lambda. It keeps the bubble referenced and keeps writing
		// to it for as long as the caller's delegate holds it.
		_onProgressUpdate += (float _f) => _bubble.curPorgress = _f;
		return _bubble;
	}

	/// <summary>
	/// Создает анимированный прогресс-бар с иконкой и автоматичски назначает обработчку на его обновление.
	/// </summary>
	public static ProgressBubble BProgress(Icons _icon, ref Action<float> _onProgressUpdate)
	{
		return BProgress(GetSprite(_icon), ref _onProgressUpdate);
	}

	/// <summary>
	/// Создает иконку в качестве кнопки, которая вращается через аниматор.
	/// </summary>
	public static IconBubble BCustom(Sprite _icon, Action _onClick = null)
	{
		var _bubble = MakeBubble<IconBubble>(instance.BubbleCustomButtonPrefab);
		_bubble.Set(_icon, _onClick);
		return _bubble;
	}

	/// <summary>
	/// Создает иконку в качестве кнопки, которая вращается через аниматор.
	/// </summary>
	public static IconBubble BCustom(Icons _icon, Action _onClick = null)
	{
		return BCustom(GetSprite(_icon), _onClick);
	}

	/// <summary>
	/// Создает бабл для животных.
	/// </summary>
	public static Bubble BAnimal(EntityYard yard)
	{
		// Instantiates directly instead of through MakeBubble, then hands the yard to the bubble.
		GameObject animalBubble = Instantiate(instance.AnimalBubble.gameObject);
		AnimalBubble bubble = animalBubble.GetComponent<AnimalBubble>();
		bubble.Init(yard);
		return bubble;
	}

	/// <summary>
	/// Создает смайл моба.
	/// </summary>
	public static Bubble BSmile()
	{
		return BPrefab(instance.BubbleSmile.gameObject);
	}

	/// <summary>
	/// Создает бабл используя префаб. Скрипт бабла должен быть назначен на префабе, иначе будет добавлен Bubble.
	/// </summary>
	public static Bubble BPrefab(GameObject _prefab)
	{
		GameObject _bubbleObject = Instantiate(_prefab);
		var _bubble = _bubbleObject.GetComponent<Bubble>();
		// A prefab without a Bubble script still yields a usable plain Bubble.
		return _bubble != null ? _bubble : _bubbleObject.AddComponent<Bubble>();
	}

	#endregion

	/// <summary>
	/// Создает поповер с кнопкой отмены.
	/// </summary>
	public static BubbleGroup ShowConfirm([NotNull] Transform _root, Action _onCancel = null)
	{
		// An existing "Confirm" group is returned as is. No new cancel bubble is created and the
		// new _onCancel is not attached.
		var _confirmBubble = Get(_root, "Confirm");
		if (_confirmBubble != null)
			return _confirmBubble;

		var _group = ShowCustom(_root, "Confirm", 5f,
			BCustom(global::Icons.CancelButton, _onCancel)
		);
		// Raises the confirm group 1.15 units along its own up axis, above the default placement.
		_group.transform.Translate(new Vector3(0, 1.15f, 0), Space.Self);

		return _group;
	}

	/// <summary>
	/// Скрывает поповер с кнопками ок, отмены если такой показан для этого обьекта.
	/// </summary>
	public static void HideConfirm([NotNull] Transform _root)
	{
		Hide(_root, "Confirm");
	}

	/// <summary>
	/// Создает поповер с иконкой.
	/// </summary>
	/// <param name="_icon">Иконка.</param>
	/// <returns>Иерархия. Обработчик очистки группы.</returns>
	public static BubbleGroup ShowIcon([NotNull] Transform _root, Sprite _icon, Action _onConfirm = null)
	{
		return ShowCustom(_root, "_icon", new Bubble[] { BIcon(_icon, _onConfirm) });
	}

	/// <summary>
	/// Показывает поповер с иконкой.
	/// </summary>
	/// <param name="_icon">Иконка.</param>
	/// <returns>Иерархия. Обработчик очистки группы.</returns>
	public static BubbleGroup ShowIcon([NotNull] Transform _root, Icons _icon, Action _onConfirm = null)
	{
		return ShowCustom(_root, "_icon", new Bubble[] { BIcon(_icon, _onConfirm) });
	}

	/// <summary>
	/// Показывает поповер с иконкой и скрывает его через определенное время.
	/// </summary>
	/// <param name="_icon">Иконка.</param>
	/// <returns>Иерархия. Обработчик очистки группы.</returns>
	public static BubbleGroup ShowIcon([NotNull] Transform _root, Sprite _icon, float _destroyIn = 2f, Action _onConfirm = null)
	{
		var _group = ShowIcon(_root, _icon, _onConfirm);
		_group.Hide(_destroyIn);
		return _group;
	}

	/// <summary>
	/// Показывает поповер с иконкой и скрывает его через определенное время.
	/// </summary>
	/// <param name="_icon">Иконка.</param>
	/// <returns>Иерархия. Обработчик очистки группы.</returns>
	public static BubbleGroup ShowIcon([NotNull] Transform _root, Icons _icon, float _destroyIn = 2f, Action _onConfirm = null)
	{
		var _group = ShowIcon(_root, _icon, _onConfirm);
		_group.Hide(_destroyIn);
		return _group;
	}

	/// <summary>
	/// Скрывает поповер с иконкой.
	/// </summary>
	public static void HideIcon([NotNull] Transform _root)
	{
		Hide(_root, "_icon");
	}

	/// <summary>
	/// Создает группу кастомных бабблов. Автоматически их расставляет над объектом.
	/// </summary>
	/// <param name="_root">Дерево объекта для которого нужно изобразить бабблы.</param>
	/// <param name="_name">Имя группы.</param>
	/// <param name="_position">Смещение.</param>
	/// <param name="_spacing">Радиус расстановки бабблов.</param>
	/// <param name="_bubbles">Бабблы в виде параметров.</param>
	/// <returns>Построенная группа бабблов.</returns>
	public static BubbleGroup ShowCustom(Transform _root, string _name, Vector3 _position, float _spacing,
		params Bubble[] _bubbles)
	{
		if (_root == null)
			return null;

		if (_bubbles == null)
			return null;

		var _node = GetBubbleNode(_root, _position);
		if (_node == null)
			return null;

		// Unlike GetBubbleNode, this also moves an already existing node to _position.
		_node.localPosition = _position;

		var _oldhierarchy = _node.GetComponentInChildren<BubbleGroup>();
		if (_oldhierarchy != null && _oldhierarchy.isActiveAndEnabled)
			_oldhierarchy.StopAllCoroutines();

		// Child 0 of the node is always the visible group. It is hidden here and stays stacked
		// behind the new one.
		DisableGroup(_node);

		var _newHierarchy = new GameObject("__unnamed").transform;

		BubbleSetParent(_newHierarchy, _node);
		// Putting the new group at index 0 keeps the rule that the first child is the shown group.
		_newHierarchy.SetAsFirstSibling();

		var _group = _newHierarchy.gameObject.AddComponent<BubbleGroup>();

		// Centres the fan around 0. With 3 bubbles the angles are -20°, 0° and +20°.
		float _angle = -(_bubbles.Length - 1) * 0.5f * bubbleSpacing;

		for (int i = 0; i < _bubbles.Length; i++)
		{
			if (_bubbles[i] != null)
			{
				var _bubbleTransform = _bubbles[i].transform;
				BubbleSetParent(_bubbleTransform, _newHierarchy);
				// The bubble at 0° sits at the group origin, and the others drop along an arc of
				// radius _spacing. For example, at 20° with spacing 3 the position is about (1.03,
				// -0.18).
				_bubbleTransform.localPosition = new Vector2(Mathf.Sin(_angle), Mathf.Cos(_angle) - 1) * _spacing;
				_bubbles[i].SetRotation(Mathf.Rad2Deg * _angle);
			}

			// Null entries still use up a slot, so the other bubbles keep their positions.
			_angle += bubbleSpacing;
		}

		_group.bubbles = _bubbles;

		if (_group == null)
			return null;

		// Replaces the "__unnamed" placeholder, so Get and Hide can find the group by this name.
		_group.gameObject.name = _name;

		return _group;
	}

	/// <summary>
	/// Создает группу кастомных бабблов. Автоматически их расставляет над объектом. Внимание! Не получится построить вторую группу бабблов в нужном месте, не уничтожив старую. Для этого нужно вызывать Hide.
	/// </summary>
	/// <param name="_root">Группа для назначения. Скорее всего это to.Hierarchy, чтоб привязаться к только что созданному объекту.</param>
	/// <param name="_name">Имя группы.</param>
	/// <param name="_spacing">Радиус расстановки бабблов.</param>
	/// <param name="_bubbles">Бабблы в виде параметров.</param>
	public static BubbleGroup ShowCustom(Transform _root, string _name, float _spacing,
		params Bubble[] _bubbles)
	{
		if (_root == null)
			return null;

		var _ret = ShowCustom(_root, _spacing, _bubbles);
		if (_ret == null)
			return null;

		_ret.gameObject.name = _name;

		return _ret;
	}

	/// <summary>
	/// Создает группу кастомных бабблов. Автоматически их расставляет над объектом. Внимание! Не получится построить вторую группу бабблов в нужном месте, не уничтожив старую. Для этого нужно вызывать Hide.
	/// </summary>
	/// <param name="_root">Группа для назначения. Скорее всего это to.Hierarchy, чтоб привязаться к только что созданному объекту.</param>
	/// <param name="_spacing">Радиус расстановки бабблов.</param>
	/// <param name="_bubbles">Бабблы в виде параметров.</param>
	public static BubbleGroup ShowCustom([NotNull] Transform _root, float _spacing,
		params Bubble[] _bubbles)
	{
		if (_bubbles == null)
			return null;

		var _node = GetBubbleNode(_root);
		if (_node == null)
			return null;

		// GetComponentInChildren skips inactive objects, so this finds only the currently shown
		// group.
		var _oldhierarchy = _node.GetComponentInChildren<BubbleGroup>();
		if (_oldhierarchy != null && _oldhierarchy.isActiveAndEnabled)
			_oldhierarchy.StopAllCoroutines();

		DisableGroup(_node);

		var _newHierarchy = new GameObject("__unnamed").transform;

		BubbleSetParent(_newHierarchy, _node);
		_newHierarchy.SetAsFirstSibling();

		var _group = _newHierarchy.gameObject.AddComponent<BubbleGroup>();


		float _angle = -(_bubbles.Length - 1) * 0.5f * bubbleSpacing;

		for (int i = 0; i < _bubbles.Length; i++)
		{
			if (_bubbles[i] != null)
			{
				var _bubbleTransform = _bubbles[i].transform;
				BubbleSetParent(_bubbleTransform, _newHierarchy);
				_bubbleTransform.localPosition = new Vector2(Mathf.Sin(_angle), Mathf.Cos(_angle) - 1) * _spacing;
				// Only this overload sets Owner on each bubble.
				_bubbles[i].Owner = _group;
				_bubbles[i].SetRotation(Mathf.Rad2Deg * _angle);
			}
			_angle += bubbleSpacing;
		}

		_group.bubbles = _bubbles;


		return _group;
	}

	/// <summary>
	/// Создает группу кастомных бабблов. Автоматически их расставляет над объектом. Внимание! Не получится построить вторую группу бабблов в нужном месте, не уничтожив старую. Для этого нужно вызывать Hide.
	/// </summary>
	/// <param name="_root">Группа для назначения. Скорее всего это to.Hierarchy, чтоб привязаться к только что созданному объекту.</param>
	/// <param name="_name">Имя группы.</param>
	/// <param name="_bubbles">Бабблы в виде параметров.</param>
	public static BubbleGroup ShowCustom([NotNull] Transform _root, string _name, params Bubble[] _bubbles)
	{
		return ShowCustom(_root, _name, bubbleRadius, _bubbles);
	}

	/// <summary>
	/// Создает группу кастомных бабблов. Автоматически их расставляет над объектом. Внимание! Не получится построить вторую группу бабблов в нужном месте, не уничтожив старую. Для этого нужно вызывать Hide.
	/// </summary>
	/// <param name="_root">Группа для назначения. Скорее всего это to.Hierarchy, чтоб привязаться к только что созданному объекту.</param>
	/// <param name="_bubbles">Бабблы в виде параметров.</param>
	public static BubbleGroup ShowCustom([NotNull] Transform _root, params Bubble[] _bubbles)
	{
		return ShowCustom(_root, bubbleRadius, _bubbles);
	}

	/// <summary>
	/// Скрывает все группы бабблов c этого объекта.
	/// </summary>
	/// <param name="_root">Группа привязки.</param>
	public static void Hide([NotNull] Transform _root)
	{
		var _node = GetBubbleNode(_root);
		// After child 0 is destroyed, the next older group moves to index 0, so EnableGroup's
		// default index shows it again.
		if (_node.childCount > 0)
		{
			DestroyImmediate(_node.GetChild(0).gameObject);
			EnableGroup(_node);
		}
	}

	/// <summary>
	/// WORKS ONLY IN PLAY MODE.
	/// </summary>
	public static void Hide(BubbleGroup _group, float _time = 0f)
	{
		if (_group != null)
		{
			HideGroup(_group.transform, _time);
		}
	}

	/// <summary>
	/// Скрывает группу бабблов с указанным именем.
	/// </summary>
	/// <param name="_root">Группа для назначения. Это объект изображения.</param>
	public static void Hide([NotNull] Transform _root, string _name, float _time = 0f)
	{
		var _group = Get(_root, _name);
		if (_group != null)
		{
			Hide(_group, _time);
		}
	}

	/// <summary>
	/// Получает мон-ноду для объекта приготовленного для изображения бабблов.
	/// </summary>
	/// <param name="_root">Мир-объект для которого нужно построить бабблы.</param>
	/// <returns>Нода для изображения.</returns>
	public static BubbleNode GetBubbleNodeMono([NotNull] Transform _root)
	{
		var _t = GetBubbleNode(_root);
		return _t != null ? _t.GetComponent<BubbleNode>() : null;
	}

	/// <summary>
	/// Остановить все корутины ноды
	/// </summary>
	public static void StopNodeRoutines([NotNull] Transform _root)
	{
		var _t = GetBubbleNode(_root);
		if (_t != null)
		{
			var _node = _t.GetComponent<BubbleNode>();
			_node.StopAllCoroutines();
		}
	}

	/// <summary>
	/// Очищает все бабблы на объекте.
	/// </summary>
	/// <param name="_root">Объект с которого нужно очистить бабблы.</param>
	/// <param name="_useDelay">Необходимо ли сделать задержку перед удалением бабблов или делать это сразу.</param>
	public static void HideAll([NotNull] Transform _root, bool _useDelay = false)
	{
		var _t = GetBubbleNode(_root);
		if (_t != null)
		{
			var _node = _t.GetComponent<BubbleNode>();
			// Coroutines cannot start on an inactive object, so an inactive node falls through to
			// immediate removal.
			if (_useDelay && _node.isActiveAndEnabled)
			{
				// Cancels an earlier delayed hide, so two HideBubble runs never overlap on the
				// same node.
				_node.StopAllCoroutines();
				_node.StartCoroutine(HideBubble(_t));
			}
			else
			{
				// DestroyImmediate removes the child at once, so childCount drops each pass.
				// Deferred Destroy would keep this loop spinning.
				while (_t.childCount > 0)
				{
					DestroyImmediate(_t.GetChild(0).gameObject);
				}
			}
		}
	}

	static IEnumerator HideBubble(Transform node)
	{
		Animator[] animators = node.GetComponentsInChildren<Animator>();
		if (animators != null && animators.Length > 0)
		{
			foreach (Animator animator in animators)
			{
				// Plays every "off" state, then waits one second for it before anything is
				// destroyed.
				animator.CrossFade("off", 0f);
			}

			yield return new WaitForSeconds(1f);
		}
		else
		{
			// With no animators, removal still waits one frame.
			yield return null;
		}

		while (node.childCount > 0)
		{
			DestroyImmediate(node.GetChild(0).gameObject);
		}
	}

	/// <summary>
	/// Получает объект группы бабблов по имени с существующего объекта.
	/// </summary>
	/// <param name="_root">Лист иерархии который раньше был создан через ShowCustom/ShowIcon/ShowProgress.</param>
	/// <param name="_name">Имя группы бабблов, которую нужно получить.</param>
	/// <returns>Объект группы бабблов, если такого не существует, то возвращает null.</returns>
	public static BubbleGroup Get([NotNull] Transform _root, string _name)
	{
		var _node = GetBubbleNode(_root);
		if (_node == null)
			return null;

		// Find looks only at direct children of the node, which is where the groups live.
		Transform _hierarchy = _node.Find(_name);
		if (_hierarchy == null)
			return null;

		return _hierarchy.GetComponent<BubbleGroup>();
	}

	/// <summary>
	/// Получает список бабблов по родительскому объекту с дерева. Если бабблов нет, то возвращает пустой список.
	/// </summary>
	[NotNull]
	public static List<T> GetBubbles<T>([NotNull] Transform _root, bool _onlyVisible = true) where T : Bubble
	{
		var _node = GetBubbleNode(_root);

		if (!_onlyVisible)
		{
			var _list = new List<T>();
			// Iterating the transform includes inactive groups, so the hidden groups stacked
			// behind are collected too.
			foreach (Transform _group in _node.transform)
			{
				var _bgroup = _group.GetComponent<BubbleGroup>();
				if (_bgroup == null)
					continue;

				_list.AddRange(_bgroup.GetBubbles<T>());
			}

			return _list;
		}

		var _activeGroup = _node.GetComponentInChildren<BubbleGroup>();
		if (_activeGroup == null)
			return new List<T>(); // if not initialized.

		return _activeGroup.GetBubbles<T>();
	}

	/// <summary>
	/// Получает кнопку подтверждения.
	/// </summary>
	public static Button GetConfirmBubble([NotNull] Transform _root)
	{
		var _list = GetBubbles<IconBubble>(_root);
		// Expects the visible group to hold exactly two IconBubbles, with cancel first and confirm
		// second. Any other count gives null.
		if (_list.Count == 2)
			return _list[1].GetComponent<Button>();

		return null;
	}

	/// <summary>
	/// Получает кнопку отмены.
	/// </summary>
	public static Button GetCancelBubble([NotNull] Transform _root)
	{
		var _list = GetBubbles<IconBubble>(_root);
		if (_list.Count == 2)
			return _list[0].GetComponent<Button>();

		return null;
	}

	/// <summary>
	/// Скрывает последний спавн группы бабблов на объекте.
	/// </summary>
	/// <param name="_groupTransform">Указатель на группу бабблов, который была возвращена через ShowCustom/ShowIcon/ShowProgress.</param>
	/// <param name="_time">Время действия кастомного бабла.</param>
	private static void HideGroup(Transform _groupTransform, float _time = 0f)
	{
		if (_groupTransform == null || _groupTransform.childCount == 0) return;

		var _groupIndex = GetGroupIndex(_groupTransform);

		if (_time <= 0f)
		{
			// Shows the next older group while the indices still match. Destroying first would
			// shift that group to _groupIndex.
			EnableGroup(_groupTransform.parent, _groupIndex + 1);

			DestroyImmediate(_groupTransform.gameObject);
		}
		else
		{
			// Runs on the Bubbles instance, not the group, so StopAllCoroutines on the old group
			// in ShowCustom does not cancel a pending timed hide.
			instance.StartCoroutine(DestroyGroupIn(_groupTransform, _time));
		}
	}

	private static IEnumerator DestroyGroupIn(Transform _groupTransform, float _time)
	{
		yield return new WaitForSeconds(_time);
		// The call uses the default time of 0, so the group is removed at once after the wait.
		HideGroup(_groupTransform);
	}

	private static int GetGroupIndex(Transform _group)
	{
		for (int i = _group.parent.childCount - 1; i >= 0; i--)
			if (_group.parent.GetChild(i) == _group)
				return i;
		return -1;
	}

	/// <summary>
	/// Получает ноду пузырей. Если такой ноды нет, то создает новую.
	/// </summary>
	public static Transform GetBubbleNode(Transform _root, Vector3 _position)
	{
		// A transform that is already a bubble node is returned as is, so callers may pass either
		// the object or its node.
		if (_root == null || _root.name == "bubble node")
			return _root;

		var _node = _root.Find("bubble node");
		if (_node == null)
		{
			_node = new GameObject("bubble node").transform;
			_node.gameObject.AddComponent<BubbleNode>();
			Billboard.ApplyBillboardRotation(_node, Camera.main, false, false, true);

			// With a near-zero world scale, parenting that keeps world values would divide by that
			// scale. In that case local values are set and the node is parented without world
			// adjustment.
			if (_root.lossyScale.sqrMagnitude > 0.001f)
			{
				_node.position = _root.position + _position;
				_node.SetParent(_root, true);
			}
			else
			{
				_node.localPosition = _position;
				_node.localScale = Vector3.one;
				_node.SetParent(_root, false);
			}
		}

		return _node;
	}

	public static Transform GetBubbleNode(Transform _root)
	{
		// Default node offset: 2.65 units above the root.
		return GetBubbleNode(_root, new Vector3(0f, 2.65f, 0f));
	}

	/// <summary>
	/// Index 0 is the shown group by default. An index past the last child is ignored.
	/// </summary>
	private static void DisableGroup(Transform _nodeRoot, int _index = 0)
	{
		if (_nodeRoot.childCount > _index)
			_nodeRoot.GetChild(_index).gameObject.SetActive(false);
	}

	private static void EnableGroup(Transform _nodeRoot, int _index = 0)
	{
		if (_nodeRoot.childCount > _index)
			_nodeRoot.GetChild(_index).gameObject.SetActive(true);
	}

	private static void BubbleSetParent(Transform _bubbleTransform, Transform _targetNode)
	{
		// SetParent keeps world values, so the local position, rotation and scale are reset right
		// after it to place the bubble at the target's origin.
		_bubbleTransform.SetParent(_targetNode);
		_bubbleTransform.localPosition = Vector3.zero;
		_bubbleTransform.localRotation = Quaternion.identity;
		_bubbleTransform.localScale = Vector3.one;
	}

	/// <summary>
	/// Создает синхронно объект бабла.
	/// </summary>
	private static T MakeBubble<T>(Transform _prefab) where T : Bubble
	{
		if (_prefab == null)
			return null;

		var _bubbleObject = Instantiate(_prefab.gameObject);
		// Returns null when the prefab is null or lacks a T component. The instantiated object is
		// still left in the scene in that case.
		return _bubbleObject.GetComponent<T>();
	}

	private static Bubbles instance;

	/// <summary>
	/// Получает указанную иконку.
	/// </summary>
	/// <param name="_icon">Необходимая иконка.</param>
	public static Sprite GetSprite(Icons _icon)
	{
		// The enum value is used directly as the index, so a value outside Icons throws.
		return instance.Icons[(int)_icon];
	}

	public static Transform GetShine()
	{
		return instance.BubbleShinePrefab;
	}
}

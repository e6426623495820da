/*
 * Crafter entity: selecting it directly claims the job queue's finished drop. Its animator enters
 * "start" when production begins and "end" when a job finishes and none is left.
 */
using UnityEngine;

namespace Mimenia.SDK.Entities
{
[RequireComponent(typeof(ComponentJobQueue), typeof(ComponentAnimator))]
public class EntityCrafter : EntityBase
{
	protected override void Init()
	{
		base.Init();

		var _data = GetData<ComponentJobQueueData>();
		// Without a job queue, none of this is wired up.
		if (_data == null)
			return;

		var _mapObject = GetData<ComponentMapObjectData>();
		if (_mapObject != null)
		{
			_mapObject.OnSelectFirst += _b => OnClick(_data, _b);
		}

		var _anim = GetData<ComponentAnimatorData>();
		if (_anim != null)
		{
			_data.OnProduceBegin += (_data1, _job) => { _anim.SwitchToState("start"); };
			_data.OnProduceFinish += (_data1, _job) =>
			{
				if (!_data1.GotJob())
				{
					_anim.SwitchToState("end");
				}
			};
		}
	}

	private bool OnClick(ComponentJobQueueData _data, bool _isSelf)
	{
		return _isSelf && _data.ClaimDrop(false);
	}
}
}

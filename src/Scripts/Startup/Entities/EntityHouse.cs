/*
 * A producer house that keeps its job queue running by calling StartJob on start, after loading,
 * and every time its drops are claimed.
 */
using UnityEngine;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using Mimenia.SDK;

namespace Mimenia.SDK.Entities
{
	[RequireComponent(typeof(ComponentMapObject))]
	public class EntityHouse : EntityProducer {

		protected override void Init()
		{
			base.Init();
			this.jobs.OnDropsClaimed += _data => {StartJob();};
		}

		public override void Start()
		{
			base.Start();
			StartJob();
		}

		public override void Deserialize(JsonObject _data)
		{
			base.Deserialize(_data);
			StartJob();
		}
	}
}

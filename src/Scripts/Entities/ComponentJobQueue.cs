/*
 * Defines the entity job queue component, which is updated once per second and holds one upgrade
 * icon per UpgradeType. OnInit must run before GetSettings: it fills an array indexed by entity
 * data id from ExistingSettings, and ids without settings stay null.
 */
using UnityEngine;
using System;
using UnityEngine.Serialization;

namespace Mimenia.SDK.Entities {
	[ComponentUpdate(UpdateEvent.PerSecond)]
	public class ComponentJobQueue : ComponentBase<ComponentJobQueueSettings, ComponentJobQueueData>  {
		public enum UpgradeType : byte {
			Price,
			Experience,
			Time,
			GREEDINESS
		}

		public static string[] UpgradeTypeNames = Enum.GetNames(typeof(ComponentJobQueue.UpgradeType));

		private ComponentJobQueueSettings[] settings;
		[FormerlySerializedAs("UpdateIcons")]
		public Sprite[] UpgradeIcons = new Sprite[UpgradeTypeNames.Length];
		public EntityData RequiredEntity;

		public override string NameShort() {
			return "JOB";
		}

		public override string NameFull() {
			return "Job Queue";
		}

		protected override void OnInit() {
			base.OnInit();
			settings = new ComponentJobQueueSettings[EntityDatabase.instance.maxID + 1];
			foreach (ComponentJobQueueSettings entitySettings in ExistingSettings) {
				if (entitySettings.Data != null) {
					settings[entitySettings.Data.id] = entitySettings;
				}
			}
		}

		public ComponentJobQueueSettings GetSettings(int _id) {
			return settings.Get(_id);
		}

		protected override void OnEnable() {
			base.OnEnable();
			if (UpgradeIcons.Length != UpgradeTypeNames.Length) {
				// Array.Resize keeps the existing icons and pads with null or drops extras, so the
				// array follows the enum when values are added or removed.
				Array.Resize(ref UpgradeIcons, UpgradeTypeNames.Length);
			}
		}
	}
}

/*
 * The settings hand out increasing entity ids, and each data instance stores one id, raising the
 * shared maximum when an id is assigned.
 */
using UnityEngine;
using Mimenia.SDK.Tools;

namespace Mimenia.SDK.Entities
{
	public class ComponentEntityIdSettings : ComponentSettingsBase
	{
        public int maxId;

        public short START_ID = 10;

        public int GetNextId()
        {
            // Example: maxId 0 gives 10 (START_ID), and the next call gives 11.
            if (maxId < START_ID)
                maxId = START_ID;
            else
                maxId++;
            return maxId;
        }
    }

	public class ComponentEntityIdData : ComponentDataBase<ComponentEntityId, ComponentEntityIdSettings>
    {
        [SerializeField, ReadOnlyInt32("Id")]
        int m_id;

        public int Id
        {
            get { return m_id; }
            set
            {
                m_id = value;
                // Keeps maxId at or above every assigned id, so GetNextId returns a value above
                // any id set through this property.
                if (value > Settings.maxId)
                    Settings.maxId = m_id;
            }
        }

		public override JsonObject Serialize ()
		{
		    var result = base.Serialize();
            result.Add("id", Id);
		    return result;
		}
		public override void Deserialize (JsonObject _data)
		{
		    object value;

		    _data.TryGetValue("id", out value);
		    if (value != null)
                Id = (int)value;
		}
    }
}

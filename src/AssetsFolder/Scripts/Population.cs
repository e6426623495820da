/*
 * Tracks a player's population and population limit, kept current from entity lifecycle events
 * hooked in the static constructor rather than read from the save. Each entity type's contribution
 * comes from a cached PopulationInfo read from filter values. Its Value adds to population, and
 * its list of limits gives the limit each successive building of that type adds. Buildings still
 * under construction are summed separately by IncompletePopulationInfo, and the buy check counts
 * them against the limit.
 */
using Candlelight;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using JetBrains.Annotations;
using UnityEngine;
using System.Collections.Generic;
using System;

[PlayerStoredMainOnly]
public class Population : PlayerStored {
    public const string NameShort = "ppl";
    public const string NameFull  = "Population";

    [Tooltip("Начальный лимит населения")]
    public int LimitStart = 100;
    [SerializeField, PropertyBackingField("Value")]
    private int value;
    [SerializeField, PropertyBackingField("Limit")]
    private int limit;

    /// <summary>
    /// Per entity type id: Left counts finished, counted entities and Right counts those under
    /// construction; Right is rewritten only by IncompletePopulationInfo.
    /// </summary>
    private Dictionary<int, IntPair> existingEntities;

    public static event Action<Population> OnValuesGlobalChanged;
    public static event Action<int> OnValuesDown;
    public static event Action<int> OnValuesUP;
    public static event Action<int> OnLimitUP;

    public event Action OnValuesChanged;

    public int ExistingComplete(EntityData _entity) {
        IntPair pair = existingEntities.GetOrDefault(_entity.id);
        return pair != null ? pair.Left : 0;
    }

    public int ExistingIncomplete(EntityData _entity) {
        IntPair pair = existingEntities.GetOrDefault(_entity.id);
        return pair != null ? pair.Right : 0;
    }

    /// <summary>
    /// Computed on first read after a reset, and resets every pair's Right count before recounting
    /// builders.
    /// </summary>
    public PopulationInfo IncompletePopulationInfo {
        get {
            if (incompleteInfo == null) {
                List<EntityBuilder> builders = Player.Entities.GetEntities<EntityBuilder>();

                incompleteInfo = new PopulationInfo();

                foreach (IntPair pair in existingEntities.Values) {
                    pair.Right = 0;
                }

                List<EntityData> unique = new List<EntityData>(builders.Count);
                foreach (EntityBuilder builder in builders) {

                    PopulationInfo info = GetPopulationInfo(builder.EntityData);
                    if(info == null) continue;

                    existingEntities.GetOrNew(builder.EntityID).Right++;

                    // Zero limits adds nothing here, not even Value. A single limit is added
                    // directly, and types with several limits are summed below per ordinal.
                    switch (info.Limit().CountSafe()) {
                        case 0: // no limit for us
                            break;
                        case 1: // a single limit
                            incompleteInfo += info;
                            break;
                        default: // between options
                            unique.AddOnce(builder.Entity);
                            break;
                    }
                }

                foreach (EntityData entity in unique) {
                    var all             = Player.Entities.GetEntities(entity);
                    var entityBuilders  = Player.Entities.GetEntities<EntityBuilder>(entity);

                    // Builders take a type's last ordinals: with 3 entities and 1 builder, i takes
                    // only 2, adding the third limit.
                    for (int i = all.Count - entityBuilders.Count; i < all.Count; ++i) {
                        incompleteInfo += new PopulationInfo(GetPopulationInfo(entity), i);
                    }
                }
            }
            return incompleteInfo;
        }
    }

    private PopulationInfo incompleteInfo;

    public class PopulationInfo {
        public EntityData Target;
        public int Value;
        private List<int> limit;

        public PopulationInfo() {
        }

		/// <summary>
		/// Reads "population", then maxPopulation1, maxPopulation2 and so on until one is missing
		/// or not positive. For the first index only, plain "maxPopulation" is the fallback, so
		/// maxPopulation = 5 alone gives [5].
		/// </summary>
		public PopulationInfo([CanBeNull] EntityData _entry) {
            Target = _entry;
            FilterValuesLocalData filterValues = Filter<FilterValuesGlobalData, FilterValuesLocalData>.GetLocals(_entry);
            if(filterValues != null) {
                Value = filterValues.GetValue("population", 0);
                limit = null;
                int index = 1;
                int limitTmp;
                do {
                    limitTmp = filterValues.GetValue("maxPopulation" + index, 0);
                    if (limitTmp <= 0 && index == 1) {
                        limitTmp = filterValues.GetValue("maxPopulation", 0);
                    }
                    ++index;

                    if (limitTmp > 0) {
                        if (limit == null) {
                            limit = new List<int>(1);
                        }
                        limit.Add(limitTmp);
                    }
                } while (limitTmp > 0);
            } else {
                Value = 0;
                limit = null;
            }
        }

		public PopulationInfo(int _value, int _limit) {
	        Value = _value;
	        limit = _limit > 0 ? new List<int> {_limit} : null;
        }

		public PopulationInfo(PopulationInfo _source, int _index) : this(_source.Value, _source.Limit(_index)) {
			Target = _source.Target;
        }

		public List<int> Limit() {
            return limit;
        }

		/// <summary>
		/// The next entity's ordinal is finished plus building count, or 0 when the type is
		/// untracked.
		/// </summary>
		public int Limit(Player _player) {
            if (limit == null || Target == null)
                return 0;

            IntPair pair = _player.Population.existingEntities.GetOrDefault(Target.id);
            if(pair == null) return Limit(0);

            return Limit(pair.Left + pair.Right);
        }

		public int Limit(int _index) {
            return limit.GetClamped(_index);
        }

		public bool IsFilled {
            get { return Value != 0 || limit != null; }
        }

		/// <summary>
		/// Mutates and returns the left side, so sums start from a fresh instance, and a copied
		/// list keeps the right side's list unshared. Once the left has a list, only first limits
		/// are added.
		/// </summary>
		public static PopulationInfo operator +(PopulationInfo _lhs, PopulationInfo _rhs) {
            _lhs.Value += _rhs.Value;
            if (_rhs.limit != null) {
                if (_lhs.limit == null) {
                    _lhs.limit = new List<int>(_rhs.limit);
                }
                else {
                    _lhs.limit[0] += _rhs.limit[0];
                }
            }
	        return _lhs;
        }
    }

    private static Dictionary<int, PopulationInfo> infos;
    private static PopulationInfo emptyInfo = new PopulationInfo();

    /// <summary>
    /// The cache is built once from the whole entity database and keeps only types with a value or
    /// limit. Other types, and null, get the shared empty info.
    /// </summary>
    public static PopulationInfo GetPopulationInfo(EntityData _entity) {
        if (_entity == null)
            return emptyInfo;
        
        if (infos == null) {
            infos = new Dictionary<int, PopulationInfo>(EntityDatabase.instance.maxID + 1);
            foreach (EntityData data in EntityDatabase.instance.entries) {

                var tmp = new PopulationInfo(data);
                if (tmp.IsFilled) {
                    infos.Add(data.id, tmp);
                }
            }
        }
        return infos.GetOrDefault(_entity.id, emptyInfo);
    }

    private static void ResetIncompleteInfo(Population _population) {
        if (_population != null)
            _population.incompleteInfo = null;
    }

	/// <summary>
	/// Applies one entity's arrival (+1) or departure (-1). Builders are skipped, and an unrepaired
	/// repairable counts only once OnEntityRepaired fires.
	/// </summary>
	private static void OnEntityAppear(EntityBase _entityBase, int _mlt) {
		if (_entityBase is EntityBuilder) return;
        Population population = _entityBase.Player.Population;

		if (population == null) return;

		PopulationInfo info = GetPopulationInfo(_entityBase.EntityData);

        EntityRepairable repairable = _entityBase as EntityRepairable;
        if (repairable != null && !repairable.IsRepaired) {
            return;
        }

        if (info == emptyInfo) return;

        IntPair pair;
        if (!population.existingEntities.TryGetValue(_entityBase.EntityData.id, out pair)) {
            pair = new IntPair(0, 0);
            population.existingEntities[_entityBase.EntityData.id] = pair;
        }

        int count = pair.Left += _mlt;
        if (count <= 0) {
            population.existingEntities.Remove(_entityBase.EntityData.id);
        }

        population.value += info.Value * _mlt;

        // The limit uses the ordinal being added or removed, so both match. With limits [10, 20],
        // a second house moves Left from 1 to 2 and adds index 1 (20), and removing it subtracts
        // the same 20.
        int limit1 = info.Limit(_mlt > 0 ? count - 1 : count) * _mlt;
        population.limit += limit1;
        
        population.OnValuesChanged.Execute();

        if(limit1 > 0)  OnLimitUP.Execute(limit1);
        else            OnValuesDown.Execute(-limit1);

        if(info.Value * _mlt > 0)   OnValuesUP.Execute(info.Value);
        else                        OnValuesDown.Execute(info.Value);
	}

    void Awake() {
        // Forwards this instance's change event to the static event shared across players.
        OnValuesChanged += () => OnValuesGlobalChanged.Execute(this);
    }

    static Population() {

        EntityBuilder.OnGlobalConfirm += delegate(EntityBuilder _builder, bool _b) {
            ResetIncompleteInfo(_builder.Player.Population);
            if (_b) {
                OnEntityAppear(_builder, 1);
            }
        };
        EntityBuilder.OnGlobalBuilt += delegate(EntityBase _base, bool _o) {
            ResetIncompleteInfo(_base.Player.Population);
        };

        Player.OnBeforeLoad += delegate(Player _player, bool _b) {
            ResetIncompleteInfo(_player.Population);
        };
        EntityBase.OnEntityCreate += delegate(EntityBase _e) {
            OnEntityAppear(_e, 1);
        };
	    // Destroys with a true flag leave the totals unchanged.
	    EntityBase.OnEntityDestroy += delegate (EntityBase _base, bool _b) {
		    if(!_b)
                OnEntityAppear(_base, -1);
	    };
        EntityRepairable.OnEntityRepaired += delegate(EntityBase _entity) {
            OnEntityAppear(_entity, 1);
        };

        EntityData.OnCanBuy += (EntityData _entity, ref bool _buy, ref string _msg) => {
            var pop = Player.Active.Population;
            if(pop == null) return;

            PopulationInfo info = GetPopulationInfo(_entity);

            if(info == null)
                return;

            // Blocks types that add population when current, pending and new population exceed the
            // limit: 90 + 5 + 10 = 105 > 100 fails with "FailPopulationLimit".
            if (info.Value > 0 && pop.Value + pop.IncompletePopulationInfo.Value + info.Value > pop.Limit) {
                _buy = false; _msg = "FailPopulationLimit";
            }
        };
    }

    /// <summary>
    /// OnEntityAppear writes the fields directly and raises OnValuesChanged once per change.
    /// </summary>
    public int Value {
        get { return value; }
        set {
            this.value = value;
            OnValuesChanged.Execute();
        }
    }

    public int Limit {
        get { return limit; }
        set {
            limit = value;
            OnValuesChanged.Execute();
        }
    }

    /// <summary>
    /// Loading starts from zero population, LimitStart as limit and no tracked entities; Serialize
    /// stores nothing, so totals are not restored from the save here.
    /// </summary>
    public override void BeforeDeserialize() {
        value = 0;
        limit = LimitStart;
        if(existingEntities == null) {
            existingEntities = new Dictionary<int, IntPair>();
        } else {
            existingEntities.Clear();
        }
    }

    public override JsonObject Serialize() {
        return null;
    }

    public override void Deserialize(JsonObject _data) {
    }
}

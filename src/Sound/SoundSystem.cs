/*
 * Single instance, created by Init and cleared by Destroy, that owns one SoundBankEx per distinct
 * SoundBank and plays per-unit state sounds. Loading maps each unit kind and unit state to a bank.
 * Each Update first advances every bank, then for each unit uses its SoundBankHolder to decide
 * whether a state sound is playing, must fade because the unit's state changed, or may start. A
 * bank's Cleanup calls OnSoundPlayCompleteDelegate, which marks the unit's holder idle so a later
 * Update can start the sound for the new state.
 */
using UnityEngine;
using System.Collections.Generic;
using GOAP;

namespace Sound
{
    public class SoundSystem
    {
        private GameObject root;

        // single instance
        public static SoundSystem instance;
        // all sounds
        readonly Dictionary<int, SoundBankEx> soundBanksExById = new Dictionary<int, SoundBankEx>();
        // sound bank by EUnitState
        readonly Dictionary<int, Dictionary<int, SoundBankEx>> entitiesSoundBanks = new Dictionary<int, Dictionary<int, SoundBankEx>>();
        // cached players
        readonly List<SoundBankEx> effectPlayers = new List<SoundBankEx>();
        /// <summary>
        /// Per-unit record of the sound started for it; an entry is created on the first successful
        /// play and reused afterwards.
        /// </summary>
        readonly Dictionary<UnitModel, SoundBankHolder> objectSoundBankHolder = new Dictionary<UnitModel, SoundBankHolder>();

        SoundSystem()
        {
            // create root GameObject to organize GameObjects hierarchy
            this.root = new GameObject("_audiosource_root");
            LevelManager.objectsTracker.AddTrackedObject(this);
        }

        /// <summary>
        /// Throws if an instance exists, so Destroy must run before Init is called again.
        /// </summary>
        public static void Init()
        {
            if (instance != null)
            {
                throw new System.Exception("Duplicate init");
            }
            instance = new SoundSystem();
        }

        /// <summary>
        /// Unsubscribes every bank from volume changes and destroys the root, which also destroys
        /// the pooled source objects parented to it.
        /// </summary>
        public void Destroy()
        {
            for (int i = 0, count = effectPlayers.Count; i < count; ++i)
            {
                this.effectPlayers[i].Destroy();
            }
            Object.Destroy(this.root);
            this.root = null;

            instance = null;
        }

        /// <summary>
        /// Clearing isPlaying lets Update start the unit's next sound; playedUnitState is reset to
        /// EUnitState.MaxSize, the value Update treats as no state.
        /// </summary>
        public void OnSoundPlayCompleteDelegate(GOAP.UnitModel unit, SoundBankEx bank)
        {
            SoundBankHolder holder;
            if (this.objectSoundBankHolder.TryGetValue(unit, out holder))
            {
                holder.isPlaying = false;
                holder.playedUnitState = EUnitState.MaxSize;
                holder.bank = null;
            }
        }

        #region Initial Loading

        /// <summary>
        /// Adds to any map already loaded for this kind; when several effects share a unit state,
        /// the first bank stays mapped and later ones are still created as banks but not mapped.
        /// </summary>
        public void LoadEntityEffects(EntityProperties eProps)
        {
            var effects = eProps.soundEffects.soundEffects;
            if (effects == null)
            {
                return;
            }

            var unitKind = (int)eProps.kind;
            Dictionary<int, SoundBankEx> unitSounds;
            if (!this.entitiesSoundBanks.TryGetValue(unitKind, out unitSounds))
            {
                unitSounds = new Dictionary<int, SoundBankEx>();
            }
            for (int i = 0, count = effects.Length; i < count; ++i)
            {
                var element = effects[i];
                var bank = this.AddSoundBankEx(element.soundBank);
                if (!unitSounds.ContainsKey((int)element.unitState))
                {
                    unitSounds[(int)element.unitState] = bank;
                }
            }
            this.entitiesSoundBanks[unitKind] = unitSounds;
        }

        public IEffectPlayer LoadAmbientEffects(AmbientSoundEffects effects)
        {
            return this.AddSoundBankEx(effects.soundEffects.soundBank);
        }

        public IEffectPlayer LoadAmbientEffects(GameObject gameObject, AmbientSoundEffects effects)
        {
            return this.AddSoundBankEx(effects.soundEffects.soundBank);
        }

        public IEffectPlayer[] LoadProjectileEffects(ProjectileSoundEffects effects)
        {
            var list = new List<IEffectPlayer>();
            foreach (var effect in effects.soundEffects)
            {
                list.Add(this.AddSoundBankEx(effect.effect));
            }
            return list.ToArray();
        }

        /// <summary>
        /// Banks are shared by SoundBank hash code, so the same asset used by several entities
        /// reuses one pool of sources.
        /// </summary>
        SoundBankEx AddSoundBankEx(SoundBank bank)
        {
            var key = bank.GetHashCode();
            SoundBankEx ret = null;
            if (!this.soundBanksExById.TryGetValue(key, out ret))
            {
                ret = new SoundBankEx(bank, this.root);
                this.soundBanksExById[key] = ret;
                this.effectPlayers.Add(ret);
            }
            return ret;
        }
        #endregion

        class SoundBankHolder
        {
            public bool isPlaying;
            public bool isStopping;
            public EUnitState playedUnitState;
            public int handler;
            public SoundBankEx bank;
        }

        public void Update(UnitModel[] units, int unitsCount)
        {
            UpdateSoundPlayers();

            for (int i = 0; i < unitsCount; ++i)
            {
                var unit = units[i];
                var unitState = unit.GetMajorUnitStateToPlaySound();
                SoundBankHolder holder;

                if (this.objectSoundBankHolder.TryGetValue(unit, out holder) && holder.isPlaying)
                {
                    if (holder.isStopping)
                    {
                        continue;
                    }
                    else if (unitState != EUnitState.MaxSize && unitState != holder.playedUnitState)
                    {
                        holder.isStopping = true;
                        holder.bank.StopSound(holder.handler);
                    }
                    else
                    {
                        continue;
                    }
                }

                if (holder == null || !holder.isPlaying)
                {
                    // Sounds start only for shooting units, units on the player's side, or units
                    // visible to or near an enemy.
                    if (unitState == EUnitState.Shooting
                        || unit.Side == RuntimeVars.playerSide
                        || unit.State(EUnitState.VisibleToEnemy)
                        || unit.State(EUnitState.IsEnemyNear))
                    {
                        PlaySound(unit, unit.transform, unitState, holder);
                    }
                }
            }
        }

        private void UpdateSoundPlayers()
        {
            for (int i = 0, count = effectPlayers.Count; i < count; ++i)
            {
                effectPlayers[i].Update();
            }
        }

        SoundBankHolder Holder()
        {
            return new SoundBankHolder();
        }

        /// <summary>
        /// Does nothing when the kind has no bank for this state or the bank has no free slot or
        /// clip; the holder is created or reset only after playback starts.
        /// </summary>
        private void PlaySound(UnitModel unit, Transform unitTransform, EUnitState unitState, SoundBankHolder holder)
        {
            int handler = -1;
            Dictionary<int, SoundBankEx> soundBanksForKind;
            SoundBankEx soundBank;
            if (this.entitiesSoundBanks.TryGetValue((int)unit.kind, out soundBanksForKind) && soundBanksForKind.TryGetValue((int)unitState, out soundBank) && soundBank.PlayWithDelegateAndTransform(unit, unitTransform, out handler))
            {
                if (holder == null)
                {
                    holder = Holder();
                }

                holder.bank = soundBank;
                holder.isPlaying = true;
                holder.isStopping = false;
                holder.playedUnitState = unitState;
                holder.handler = handler;
                this.objectSoundBankHolder[unit] = holder;
            }
        }
    }

}

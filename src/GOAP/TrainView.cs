/*
 * Drives a reinforcement train through its states and plays its sounds. Init must run with the
 * model first, then ManualUpdate each frame, and Destroy to drop the event subscriptions.
 * ManualUpdate dispatches on model.CurrentState: Delay waits for a battle time, Arrive moves
 * toward arriveTarget, Stop brakes after heavy damage, OnPosition waits for HP to fall below the
 * threshold, and Retreat drives to retreatTarget and removes the unit. Speed and sound cues both
 * follow the model's LeftPersent value, read before and after each move.
 */
using System;
using UnityEngine;
using GOAP.Target;

namespace GOAP
{
    public class TrainView : MonoBehaviour
    {
        [Serializable]
        public struct ModelConfig
        {
            public ESide side;
            public float hp;
            public WeaponTemplate weapon;
            public string trainName;
            public float inputDamageModifier;
		}

		[Serializable]
        public struct ViewConfig
        {
            public Transform gunsLinePos;
            public float gunsSpacing;
        }

        public ModelConfig modelConfig;
        public ViewConfig viewConfig;

        [SerializeField] float timeToTrigger;
        [SerializeField] AnimationCurve arriveSpeed;
        [SerializeField] AnimationCurve retreatSpeed;
        [SerializeField] Transform arriveTarget;
        [SerializeField] Transform retreatTarget;
        /// <summary>
        /// Fraction of MaxHP below which the train brakes while arriving and leaves once on
        /// position; 0.5 means half of MaxHP.
        /// </summary>
        [SerializeField] float retreatThreshold = 0.5f;
        [SerializeField] I2.Loc.LocalizedString arriveMessage;
        [SerializeField] I2.Loc.LocalizedString retreatMessage;
        [SerializeField] ParticleSystem smokeParticle;
        [Header("Sound")]
        [SerializeField] AudioClip startSound;
        [SerializeField] AudioClip stopSound;
        [SerializeField] AudioClip hornSound;
        [SerializeField] AudioClip driveSound;
        [UnityEngine.Serialization.FormerlySerializedAs("audioSource1")]
        [SerializeField] AudioSource ambientSource;
        [UnityEngine.Serialization.FormerlySerializedAs("audioSource2")]
        [SerializeField] AudioSource effectSource;

        TrainModel model;

        /// <summary>
        /// Inspector volumes captured in Init, so each volume change scales from these instead of
        /// compounding on the last value.
        /// </summary>
        float ambientInitVolume;
        float effectInitVolume;

        /// <summary>
        /// Links view and model, subscribes to speed and volume events, and applies the current
        /// volume at once. A train loaded mid-run gets the sound matching its LeftPersent: above
        /// 0.95 start, above 0.2 drive, above 0.05 stop, else silence; a dead train loses its
        /// smoke.
        /// </summary>
        public void Init(TrainModel model)
        {
            this.model = model;
            model.trainView = this;
            ambientInitVolume = ambientSource.volume;
            effectInitVolume = effectSource.volume;

            BattleLogic.instance.OnGameSpeedChanged += OnGameSpeedChanged;
            SoundController.OnVolumeLevelChanged += OnVolumeLevelChanged;
            OnVolumeLevelChanged(SoundController.volumeLevel, SoundController.volumeLevel);

            switch (model.CurrentState) {
                case ETrainState.Arrive:
                case ETrainState.Retreat:
                    float hp = model.LeftPersent;
                    if (hp > 0.95f) {
                        PlayStartSound();
                    } else if (hp > 0.2f) {
                        PlayDriveSound();
                    } else if (hp > 0.05f) {
                        PlayStopSound();
                    }
                    break;
                case ETrainState.Dead:
                    GameObject.Destroy(smokeParticle.gameObject);
                    smokeParticle = null;
                    break;
            }
        }

        void OnVolumeLevelChanged(float oldValue, float newValue)
        {
            ambientSource.volume = ambientInitVolume * newValue;
            effectSource.volume = effectInitVolume * newValue;
        }

        /// <summary>
        /// A speed of zero or less pauses both sources; any positive speed resumes them.
        /// </summary>
        void OnGameSpeedChanged(float speed)
        {
            if (speed > 0) {
                ambientSource.UnPause();
                effectSource.UnPause();
            } else {
                ambientSource.Pause();
                effectSource.Pause();
            }
        }

        public void Kill()
        {
            model.CurrentState = ETrainState.Dead;
            GameObject.Destroy(smokeParticle.gameObject);
            smokeParticle = null;
            ambientSource.Stop();
            effectSource.Stop();
        }

        /// <summary>
        /// Only unsubscribes; the null check skips BattleLogic when its instance is already gone.
        /// </summary>
        public void Destroy()
        {
            if (BattleLogic.instance != null) {
                BattleLogic.instance.OnGameSpeedChanged -= OnGameSpeedChanged;
            }
            SoundController.OnVolumeLevelChanged -= OnVolumeLevelChanged;
        }

        public void ManualUpdate()
        {
            // A zero step, as when the game is paused, skips all state work; Dead and any other
            // state do nothing here.
            if (RuntimeVars.deltaTime <= 0f) {
                return;
            }

            switch (model.CurrentState) {
                case ETrainState.Delay:
                    Delay();
                    break;
                case ETrainState.Arrive:
                    MoveToDestination();
                    break;
                case ETrainState.Stop:
                    Stop();
                    break;
                case ETrainState.OnPosition:
                    OnPosition();
                    break;
                case ETrainState.Retreat:
                    Retreat();
                    break;
            }
        }

        void PlayStartSound()
        {
            ambientSource.clip = startSound;
            ambientSource.loop = false;
            // An inactive source cannot play now, so it is marked to start when it becomes
            // enabled.
            if (ambientSource.isActiveAndEnabled) ambientSource.Play();
            else ambientSource.playOnAwake = true;
        }

        void PlayDriveSound()
        {
            ambientSource.clip = driveSound;
            ambientSource.loop = true;
            if (ambientSource.isActiveAndEnabled) ambientSource.Play();
            else ambientSource.playOnAwake = true;
        }

        void PlayStopSound()
        {
            ambientSource.clip = stopSound;
            ambientSource.loop = false;
            if (ambientSource.isActiveAndEnabled) ambientSource.Play();
            else ambientSource.playOnAwake = true;
        }

        void PlayHorn()
        {
            effectSource.PlayOneShot(hornSound);
        }

        void Delay()
        {
            // Once battle time passes timeToTrigger, the goal and its starting squared distance
            // are set on the model before the state changes.
            if (BattleLogic.instance.TimeSinceBattleStart >= timeToTrigger) {
                model.targetPos = arriveTarget.position.ConvertPos();
                model.startDistanceSqr = model.SqrDistance(model.targetPos);
                MonoBehaviourSingleton<BattleUIController>.instance.pages.general.notificationPanel.
                    AddNotification(model.side, arriveMessage, model.PositionV2, "Reinforcements");
                PlayStartSound();
                model.CurrentState = ETrainState.Arrive;
            }
        }

        void MoveToDestination()
        {
            float initLeftValue = model.LeftPersent;
            // A value at zero means the train has arrived.
            if (initLeftValue <= Mathf.Epsilon) {
                model.CurrentState = ETrainState.OnPosition;
                return;
            }

            // Speed comes from the arrive curve sampled at the current LeftPersent; the 2D step is
            // then placed at the terrain height.
            model.maxSpeed = arriveSpeed.Evaluate(initLeftValue);
            Vector2 nextPos = Vector2.MoveTowards(model.PositionV2, model.targetPos, model.maxSpeed * RuntimeVars.deltaTime);
            model.Position = nextPos.ConvertPos(TerrainController.instance.GetHeight(nextPos.x, nextPos.y));
            model.regimentModifier.InitDotPositions(Modifier.Regiment.EOffset.Idle);

            // Checked after moving; falling under the threshold plays the stop sound and starts
            // braking.
            if (model.HP < model.MaxHP * retreatThreshold) {
                PlayStopSound();
                model.CurrentState = ETrainState.Stop;
                return;
            }

            var leftValue = model.LeftPersent;

            // Each cue fires once per crossing by comparing the values before and after the move.
            // Example: going from 0.31 to 0.29 passes 0.3 and blows the horn; on the next frame
            // both are below, so it stays quiet.
            if (leftValue < 0.2f) {
                if (initLeftValue >= 0.2f) {
                    PlayStopSound();
                }
            } else if (!ambientSource.isPlaying && ambientSource.clip != driveSound) {
                PlayDriveSound();
            }

            if (leftValue < 0.3f) {
                if (initLeftValue >= 0.3f) {
                    PlayHorn();
                }
            } else if (leftValue < 0.7f) {
                if (initLeftValue >= 0.7f) {
                    PlayHorn();
                }
            }
        }

        void Stop()
        {
            // Each frame the speed eases toward zero by deltaTime times gameTimeRatio over 20,
            // still moving toward the goal; below 0.1 the train is on position. With HP still
            // under the threshold, OnPosition starts the retreat on its next update.
            model.maxSpeed = Mathf.Lerp(model.maxSpeed, 0f, RuntimeVars.deltaTime * Config.gameSettings.other.gameTimeRatio / 20f);
            Vector2 nextPos = Vector2.MoveTowards(model.PositionV2, model.targetPos, model.maxSpeed * RuntimeVars.deltaTime);
            model.Position = nextPos.ConvertPos(TerrainController.instance.GetHeight(nextPos.x, nextPos.y));
            model.regimentModifier.InitDotPositions(Modifier.Regiment.EOffset.Idle);
            if (model.maxSpeed < 0.1f) {
                model.CurrentState = ETrainState.OnPosition;
                return;
            }
        }

        void OnPosition()
        {
            // Sets the retreat goal and start distance, notifies the side and replays the start
            // sound before switching state.
            if (model.HP < model.MaxHP * retreatThreshold) {
                model.targetPos = retreatTarget.position.ConvertPos();
                model.startDistanceSqr = model.SqrDistance(model.targetPos);
                MonoBehaviourSingleton<BattleUIController>.instance.pages.general.notificationPanel.
                    AddNotification(model.side, retreatMessage, model.PositionV2, "Reinforcements");
                PlayStartSound();
                model.CurrentState = ETrainState.Retreat;
            }
        }

        void Retreat()
        {
            float initLeftValue = model.LeftPersent;
            // Reaching the retreat goal removes the unit immediately.
            if (initLeftValue < Mathf.Epsilon) {
                MonoBehaviourSingleton<UnitManager>.instance.KillUnitImmediate(model);
                return;
            }

            model.maxSpeed = retreatSpeed.Evaluate(initLeftValue);
            Vector2 nextPos = Vector2.MoveTowards(model.PositionV2, model.targetPos, model.maxSpeed * RuntimeVars.deltaTime);
            model.Position = nextPos.ConvertPos(TerrainController.instance.GetHeight(nextPos.x, nextPos.y));
            model.regimentModifier.InitDotPositions(Modifier.Regiment.EOffset.Idle);

            var leftValue = model.LeftPersent;

            if (leftValue < 0.2f) {
                if (initLeftValue >= 0.2f) {
                    PlayStopSound();
                }
            } else if (!ambientSource.isPlaying && ambientSource.clip != driveSound) {
                PlayDriveSound();
            }

            // Retreat horns sound when passing 0.99 and 0.7, while arrival uses 0.7 and 0.3.
            if (leftValue < 0.7f) {
                if (initLeftValue >= 0.7f) {
                    PlayHorn();
                }
            } else if (leftValue < 0.99f) {
                if (initLeftValue >= 0.99f) {
                    PlayHorn();
                }
            }
        }
    }
}

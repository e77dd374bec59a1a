/*
 * Capture point that tracks its owner and the progress of a capture. UpdateColliders sums a
 * weighted power per side from nearby units, and ManualUpdate, driven by ObjectivesManager.Update,
 * turns the power difference into score changes until a side reaches captureScore or pushes the
 * score below zero. Ownership changes go through the Side setter, which can post a localized
 * notification and raises OnSideChanged. State comes from a save, from multi-day data or from a
 * fresh ObjectiveData.
 */
using System;
using GOAP;
using GOAP.AI;
using I2.Loc;
using UnityEngine;

namespace MapPoint
{
	public sealed class ObjectivePoint : Point<ObjectivePoint, ObjectiveData>, IObjectAI
	{
		[SerializeField]
		internal ESide startSide;

		[SerializeField]
		private bool captureMessages;

		public int victoryPoints = 30;

		public float priority;

		[SerializeField]
		public float radius = 300f;

		[SerializeField]
		public float captureRange = 200f;

		public float captureScore = 1000f;

		[SerializeField]
		private RectTransform hudPrefab;

		[NonSerialized]
		public bool dontDestroyBetweenMissions;

		public bool isHidden;

		[SerializeField]
		private LocalizedString textName;

		[SerializeField]
		private LocalizedString textDescription;
		
		private CapturePointHud hud;

		private float southPower;

		private float northPower;

		public event Action OnSideChanged;

		public string DebugName
		{
			get
			{
				return base.name;
			}
		}

		public float UserData { get; set; }

		public float Priority
		{
			get
			{
				return priority;
			}
		}

		/// <summary>
		/// Picks the state source: a saved battle reads by GameObject name, a non-mission point
		/// with a multi-day controller reads the multi-day data, and anything else starts fresh; a
		/// lookup that finds nothing also starts fresh.
		/// </summary>
		public override void Init(EPointType type)
		{
			ObjectiveData objectiveData;
			if (RuntimeVars.startMode == EStartMode.SavedBattle)
			{
				objectiveData = RuntimeVars.savedGame.battle.objectivePointsManagerData.GetDataForPoint(base.name);
				if (objectiveData == null)
				{
					objectiveData = new ObjectiveData(this);
				}
			}
			else if (type != EPointType.Mission && MultiDayController.instance != null)
			{
				objectiveData = MultiDayController.instance.data.objectivePointsManagerData.GetDataForPoint(base.name);
				if (objectiveData == null)
				{
					objectiveData = new ObjectiveData(this);
				}
			}
			else
			{
				objectiveData = new ObjectiveData(this);
			}
			InitInternal(objectiveData);
		}

		public override void Destroy()
		{
			if (hud != null)
			{
				hud.Destroy();
			}
			base.Destroy();
		}

		public string Name
		{
			get
			{
				LocalizedString locName = textName;
				if (string.IsNullOrEmpty(locName))
				{
					return base.name;
				}
				return locName;
			}
		}

		public string Description { get { return textDescription; } }

		public ESide Side
		{
			get
			{
				return data.side;
			}
			// Setting the current owner again returns at once, so no message or event fires.
			private set
			{
				if (data.side == value)
				{
					return;
				}
				// The message is built before data.side changes, so data.side still holds the old
				// owner here; that picks the player-lost or AI-lost text when the point turns
				// neutral.
				if (captureMessages)
				{
					string text;
					if (value != ESide.Neutral)
					{
						text = ScriptLocalization.Get("Battle/ObjectivePoint/CapturePointMessage");
						StringUtil.Replace(ref text, "%POINT_NAME%", Name);
						StringUtil.Replace(ref text, "%SIDE%", ScriptLocalization.Get("Battle/ObjectivePoint/" + value.ToString()));
					}
					else
					{
						text = ((data.side == RuntimeVars.playerSide)
						       ? ScriptLocalization.Get("Battle/ObjectivePoint/PlayerToNeutralMessage")
						       : ScriptLocalization.Get("Battle/ObjectivePoint/AiToNeutralMessage"));
						StringUtil.Replace(ref text, "%POINT_NAME%", Name);
					}
					BattleUIController.instance.pages.general.notificationPanel.AddNotification(value, text, base.transform.position.ConvertPos(), "Capture");
				}
				data.side = value;
				if (this.OnSideChanged != null)
				{
					this.OnSideChanged();
				}
			}
		}

		public ESide CaptureSide
		{
			get
			{
				return data.captureSide;
			}
		}

		public float Score { get { return data.score; } }

		#region IObjectAI members

		public bool ShowDebugAI
		{
			get
			{
				return true;
			}
			set
			{
				
			}
		}

		public float ResponseAreaRadius
		{
			get
			{
				var result = radius;

				// Takes the larger of the inspector radius and the owning side's commander
				// threshold; for example, radius 300 and threshold 500 give 500. Without data, a
				// commander manager or settings, the plain radius is used.
				if (data != null &&
				    CommanderManager.instance != null)
				{
					var settings = CommanderManager.instance.GetSettings(Side);
					if (settings != null)
					{
						result = Mathf.Max(result,
						                   settings.enemiesDistanceThresholdObjectviePoint);
					}
				}

				return result;
			}
		}

		#endregion

		protected override void InitHud()
		{
			// Hidden points and points without a prefab get no HUD, which is why ShowHud, HideHud
			// and Destroy check hud for null.
			if (hudPrefab == null || isHidden)
			{
				return;
			}
			RectTransform rectTransform = Instantiate<RectTransform>(hudPrefab);
			rectTransform.SetParent(BattleUIController.instance.level0.capturePointsParent, false);
			hud = rectTransform.GetComponent<CapturePointHud>();
			hud.Init(this);
		}

		public void ManualUpdate()
		{
			// With no unit inside captureRange, a neutral point bleeds score toward zero at
			// neutralPointLosingSpeed and forgets its capturing side on reaching zero, while an
			// owned point regenerates up to captureScore.
			if (northPower == 0f && southPower == 0f)
			{
				if (data.side == ESide.Neutral)
				{
					if (data.score == 0f)
					{
						return;
					}
					data.score -= RuntimeVars.deltaTime * MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.neutralPointLosingSpeed;
					if (data.score <= 0f)
					{
						data.score = 0f;
						data.captureSide = ESide.Neutral;
					}
				}
				else
				{
					if (data.score == captureScore)
					{
						return;
					}
					data.score += RuntimeVars.deltaTime * MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.capturedPointRegenSpeed;
					if (data.score > captureScore)
					{
						data.score = captureScore;
					}
				}
			}
			// Equal powers, including both zero, leave the score alone here. Otherwise an owner
			// gains score by its advantage and loses it by its deficit, and a neutral point
			// advances or rolls back the side already capturing it.
			if (southPower != northPower)
			{
				switch (data.side)
				{
					case ESide.North:
						data.score += RuntimeVars.deltaTime * (northPower - southPower);
						break;
					case ESide.South:
						data.score += RuntimeVars.deltaTime * (southPower - northPower);
						break;
					case ESide.Neutral:
						switch (data.captureSide)
						{
						case ESide.North:
							data.score += RuntimeVars.deltaTime * (northPower - southPower);
							// A capturer with no units left on the point also suffers the neutral
							// decay on top of the enemy push.
							if (northPower == 0f)
							{
								data.score -= RuntimeVars.deltaTime * MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.neutralPointLosingSpeed;
							}
							break;
						case ESide.South:
							data.score += RuntimeVars.deltaTime * (southPower - northPower);
							if (southPower == 0f)
							{
								data.score -= RuntimeVars.deltaTime * MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.neutralPointLosingSpeed;
							}
							break;
						case ESide.Neutral:
							// Starting a capture from zero: north 5, south 0 and deltaTime 0.1
							// give score 0.5 with North as capturing side.
							data.score = Math.Abs(RuntimeVars.deltaTime * (southPower - northPower));
							if (southPower > northPower)
							{
								data.captureSide = ESide.South;
							}
							else
							{
								data.captureSide = ESide.North;
							}
							break;
						}
						break;
				}
				// Reaching captureScore clamps the score and hands a neutral point to its
				// capturing side through the Side setter.
				if (data.score >= captureScore)
				{
					data.score = captureScore;
					if (data.side == ESide.Neutral)
					{
						Side = data.captureSide;
					}
				}
				else if (data.score < 0f)
				{
					// A negative score means the stronger side overran the other; the overshoot
					// becomes the new score and that side takes ownership directly. For example,
					// owner North at 0.2 with south 5, north 0 and deltaTime 0.1 reaches -0.3,
					// which becomes 0.3, and the point turns South.
					data.score = -data.score;
					data.captureSide = ((!(northPower > southPower)) ? ESide.South : ESide.North);
					Side = data.captureSide;
				}
			}
		}
		
		public bool IsUnitInAIResponseArea(UnitModel unit)
		{
			return unit.InRange(position, ResponseAreaRadius);
		}

		public bool IsUnitInAICaptureArea(UnitModel unit)
		{
			return unit.InRange(position, captureRange);
		}

		internal override void UpdateColliders(UnitModel[] units, int unitsCount)
		{
			southPower = 0f;
			northPower = 0f;
			for (int i = 0; i < unitsCount; i++)
			{
				UnitModel item = units[i];
				if (item.IsValid)
				{
					Vector3 position = item.Position;
					// Only the horizontal x and z offset is tested, so height differences do not
					// matter.
					float counterX = position.x - this.position.x;
					float counterZ = position.z - this.position.z;
					float sqrMagnitude = counterX * counterX + counterZ * counterZ;
					if (sqrMagnitude < captureRange * captureRange)
					{
						// Each unit adds HP / (distance + objectiveCaptureFactor); for example, HP
						// 100 at distance 50 with factor 50 adds 1. Units of any other side add
						// nothing.
						switch (item.Side)
						{
							case ESide.North:
								northPower += item.HP / (item.Distance(this.position) + MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.objectiveCaptureFactor);
								break;
							case ESide.South:
								southPower += item.HP / (item.Distance(this.position) + MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.objectiveCaptureFactor);
								break;
						}
					}
				}
			}
		}
		
		internal override void Activate()
		{
			base.Activate();
			// Registers with the commander manager before showing the HUD; Deactivate undoes the
			// same steps in reverse.
			CommanderManager.instance.AddObjective(this);
			ShowHud();
		}

		internal override void Deactivate()
		{
			HideHud();
			CommanderManager.instance.RemoveObjective(this);
			base.Deactivate();
		}

		protected override void ShowHud()
		{
			if (hud != null)
			{
				hud.gameObject.SetActive(true);
			}
		}

		protected override void HideHud()
		{
			if (hud != null)
			{
				hud.gameObject.SetActive(false);
			}
		}

		public override string ToString()
		{
			return base.name + "(" + Side + ")";
		}

		/// <summary>
		/// Sets ownership directly, with no capture message. Any pending capture is cleared, a side
		/// other than Neutral gets a full score, and a neutral capture keeps the current score.
		/// OnSideChanged fires only if the owner actually changes.
		/// </summary>
		public void Capture(ESide side)
		{
			data.captureSide = ESide.Neutral;
			if (side != ESide.Neutral)
			{
				data.score = captureScore;
			}
			if (data.side != side)
			{
				data.side = side;
				if (this.OnSideChanged != null)
				{
					this.OnSideChanged();
				}
			}
		}

		public EGoalType GoalType { get { return EGoalType.Objective; } }

		internal override bool IsValid
		{
			get
			{
				// A point counts only while inside the game field and listed by GameObject name
				// among the current mission's active objectives.
				return TerrainController.instance.InGameFieldBounds(position) &&
					Array.IndexOf(BattleLogic.instance.missionManager.CurrentMission.activeObjectives, base.name) >= 0;
			}
		}
		
		Vector3 IObjectAI.Position { get { return Position; } }
	}
}

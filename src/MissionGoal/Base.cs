/*
 * Base component for mission objectives. It holds an EState, raises OnStateChanged when the state
 * changes and, while active, flags the mission manager's state as dirty. It can create its own HUD
 * element, and it saves its state as a versioned record checked against its own type name.
 */
using System;
using System.IO;
using UnityEngine;
using UI.Battle.General;
using UI.Battle.General.MissionGoal;

namespace MissionGoal
{
	public abstract class Base : MonoBehaviour
	{
		private const ushort VERSION = 2;

		protected UI.Battle.General.MissionGoal.Base hud;

		private EState state;

		private bool isActive;

		public virtual EState State
		{
			get
			{
				return state;
			}
			set
			{
				// Setting the same value does nothing. Changes made before Activate or after
				// Deactivate raise the event but do not flag the mission.
				if (state != value)
				{
					state = value;
					if (this.OnStateChanged != null)
					{
						this.OnStateChanged(state);
					}
					if (isActive)
					{
						BattleLogic.instance.missionManager.MarkMissionStateDurty();
					}
				}
			}
		}

		public event Action<EState> OnStateChanged;

		public virtual void Activate()
		{
			LevelManager.objectsTracker.AddTrackedObject(this, base.name);
			isActive = true;
		}

		public virtual void Deactivate()
		{
			isActive = false;
		}

		/// <summary>
		/// A null prefab leaves hud unset.
		/// </summary>
		public void InitUI(RectTransform prefab)
		{
			if (prefab != null)
			{
				RectTransform rectTransform = UnityEngine.Object.Instantiate(prefab);
				MonoBehaviourSingleton<BattleUIController>.instance.pages.general.topPanel.goalsPanel.AddGoalUi(rectTransform);
				hud = rectTransform.GetComponent<UI.Battle.General.MissionGoal.Base>();
				hud.Init(this);
			}
		}

		public virtual Vector2? Position
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Registers with the objects tracker, then restores state. Only version 2 is read; any
		/// other version throws and leaves the objective inactive.
		/// </summary>
		public virtual void Activate(BinaryReader r)
		{
			LevelManager.objectsTracker.AddTrackedObject(this, base.name);
			ushort num = r.ReadUInt16();
			switch (num)
			{
			case 2:
				LoadCurrent(r);
				break;
			default:
				throw new Exception("Not supported save version " + num);
			}
			isActive = true;
		}

		private void LoadCurrent(BinaryReader r)
		{
			string text = r.ReadString();
			if (text != GetType().ToString())
			{
				throw new Exception("Different mission objective types. Saved=" + text + " actual=" + GetType());
			}
			// Assigns the field directly, so restoring raises no event and flags nothing.
			state = (EState)r.ReadInt32();
		}

		/// <summary>
		/// Layout: ushort 2, the runtime type name, then the state as an int.
		/// </summary>
		public virtual void Write(BinaryWriter w)
		{
			w.Write((ushort)2);
			w.Write(GetType().ToString());
			w.Write((int)state);
		}
	}
}

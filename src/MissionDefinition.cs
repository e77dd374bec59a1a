/*
 * Runs one battle mission: win and loss goals built from objective lists, AI goals that choose the
 * default commander's settings, fortification settings and deployment text. Activate starts the
 * objectives, shows the timer that ends first, enables the object and schedules repeated AI
 * updates and a check for the player having no units left; Deactivate stops all of this.
 * UpdateState turns the goals into victory, defeat or none. GetData and Activate(byte[]) save and
 * restore goal state as a versioned binary record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using GOAP;
using UI.Battle.General;
using I2.Loc;
using JetBrains.Annotations;
using MapPoint;
using UnityEngine;
using UnityEngine.Serialization;
using LocalizedString = I2.Loc.LocalizedString;

[RequireComponent (typeof(LevelSettings))]
public class MissionDefinition : MonoBehaviour
{
	public enum EState
	{
		None = -1,
		Victory,
		Defeat,
		MaxSize
	}

	/// <summary>
	/// Combines three objective lists: any OR objective complete, all AND objectives complete and
	/// no NOT objective complete.
	/// </summary>
	[Serializable]
	public struct Goal
	{
		private const ushort VERSION = 0;

		public MissionGoal.Base[] orObjectives;

		public MissionGoal.Base[] andObjectives;

		public MissionGoal.Base[] notObjectives;

		public bool State
		{
			get
			{
				// The result starts false. OR makes it any-complete, AND starts it true only when
				// OR is empty, and NOT starts it true only when both other lists are empty. So
				// with OR present the goal needs one OR objective and every AND objective
				// complete, and with all lists empty it is false. Example: OR = [incomplete,
				// complete] and AND = [complete] gives true.
				bool num = false;
				if (orObjectives.Length > 0)
				{
					for (int num2 = orObjectives.Length - 1; num2 >= 0; num2--)
					{
						num |= orObjectives[num2].State == MissionGoal.EState.Complete;
					}
				}
				if (andObjectives.Length > 0)
				{
					if (orObjectives.Length == 0)
					{
						num = true;
					}
					for (int num2 = andObjectives.Length - 1; num2 >= 0; num2--)
					{
						num &= andObjectives[num2].State == MissionGoal.EState.Complete;
					}
				}
				if (notObjectives.Length > 0)
				{
					if (orObjectives.Length == 0 && andObjectives.Length == 0)
					{
						num = true;
					}
					for (int num2 = notObjectives.Length - 1; num2 >= 0; num2--)
					{
						num &= notObjectives[num2].State != MissionGoal.EState.Complete;
					}
				}
				return num;
			}
		}

		/// <summary>
		/// Activates each objective in OR, AND, NOT order and returns the timer objective to show,
		/// or null if there is none.
		/// </summary>
		public ITopPanelTimer Activate()
		{
			ITopPanelTimer timerToDisplay = null;
			ActivateGoals(orObjectives, ref timerToDisplay);
			ActivateGoals(andObjectives, ref timerToDisplay);
			ActivateGoals(notObjectives, ref timerToDisplay);
			return timerToDisplay;
		}

		private void ActivateGoals(MissionGoal.Base[] searchArray, ref ITopPanelTimer timerToDisplay)
		{
			for (int i = searchArray.Length, j = 0; j < i; j++)
			{
				MissionGoal.Base obj = searchArray[j];
				obj.Activate();
				ITopPanelTimer topPanelTimer = obj as ITopPanelTimer;
				// Keeps the timer with the fewest seconds left among those whose UI is not
				// disabled; on a tie the earlier one stays.
				if (topPanelTimer != null && !topPanelTimer.DisableUI && (timerToDisplay == null || timerToDisplay.LeftSeconds > topPanelTimer.LeftSeconds))
				{
					timerToDisplay = topPanelTimer;
				}
			}
		}

		public void Deactivate()
		{
			for (int num = andObjectives.Length - 1; num >= 0; num--)
			{
				andObjectives[num].Deactivate();
			}
			for (int num = orObjectives.Length - 1; num >= 0; num--)
			{
				orObjectives[num].Deactivate();
			}
			for (int num = notObjectives.Length - 1; num >= 0; num--)
			{
				notObjectives[num].Deactivate();
			}
		}

		/// <summary>
		/// Restores from a record made by Write; only version 0 is read, and any other version
		/// throws.
		/// </summary>
		public void Activate(BinaryReader r)
		{
			ushort num = r.ReadUInt16();
			switch (num)
			{
			case 0:
				LoadCurrent(r);
				break;
			default:
				throw new Exception("Not supported save version " + num);
			}
		}

		private void LoadCurrent(BinaryReader r)
		{
			// The counts must match the scene's lists, because each saved entry is applied by
			// position.
			int num = r.ReadInt32();
			if (num != orObjectives.Length)
			{
				throw new Exception("OR objectives count changed");
			}
			int num2 = r.ReadInt32();
			if (num2 != andObjectives.Length)
			{
				throw new Exception("AND objectives count changed");
			}
			int num3 = r.ReadInt32();
			if (num3 != notObjectives.Length)
			{
				throw new Exception("NOT objectives count changed");
			}
			for (int i = 0; i < num; i++)
			{
				orObjectives[i].Activate(r);
			}
			for (int j = 0; j < num2; j++)
			{
				andObjectives[j].Activate(r);
			}
			for (int k = 0; k < num3; k++)
			{
				notObjectives[k].Activate(r);
			}
		}

		/// <summary>
		/// Layout: ushort version 0, the OR, AND and NOT counts as ints, then each objective's own
		/// record in the order LoadCurrent reads them.
		/// </summary>
		public void Write(BinaryWriter w)
		{
			w.Write((ushort)0);
			int num = orObjectives.Length;
			w.Write(num);
			int num2 = andObjectives.Length;
			w.Write(num2);
			int num3 = notObjectives.Length;
			w.Write(num3);
			for (int i = 0; i < num; i++)
			{
				orObjectives[i].Write(w);
			}
			for (int j = 0; j < num2; j++)
			{
				andObjectives[j].Write(w);
			}
			for (int k = 0; k < num3; k++)
			{
				notObjectives[k].Write(w);
			}
		}
	}

	/// <summary>
	/// Condition for using aiSettings: every AND objective true, no NOT objective true, and at
	/// least one OR objective true unless the OR list is empty. A goal with all lists empty
	/// therefore holds.
	/// </summary>
	[Serializable]
	public struct AIGoal
	{
		public AISettings aiSettings;

		public AIObjective.BaseObjective[] orObjectives;

		public AIObjective.BaseObjective[] andObjectives;

		public AIObjective.BaseObjective[] notObjectives;

		public bool State
		{
			get
			{
				// Returns as soon as a check fails; the AND and NOT lists are tested before OR.
				for (int num = andObjectives.Length - 1; num >= 0; num--)
				{
					if (!andObjectives[num].State)
					{
						return false;
					}
				}
				for (int num = notObjectives.Length - 1; num >= 0; num--)
				{
					if (notObjectives[num].State)
					{
						return false;
					}
				}
				if (orObjectives.Length == 0)
				{
					return true;
				}
				for (int num = orObjectives.Length - 1; num >= 0; num--)
				{
					if (orObjectives[num].State)
					{
						return true;
					}
				}
				return false;
			}
		}

		public void Init()
		{
			for (int num = orObjectives.Length - 1; num >= 0; num--)
			{
				orObjectives[num].Init();
			}
			for (int num = andObjectives.Length - 1; num >= 0; num--)
			{
				andObjectives[num].Init();
			}
			for (int num = notObjectives.Length - 1; num >= 0; num--)
			{
				notObjectives[num].Init();
			}
		}
	}

	[Serializable]
	public class AIFortifications
	{
		public Fortification.AISettings aiSettings;

		public Fortification fortification;

		public AIFortifications()
		{
			aiSettings = new Fortification.AISettings();
		}
	}

	private const ushort VERSION = 0;

	/// <summary>
	/// Seconds between no-units checks in game time; the value is divided by the game time ratio
	/// when scheduled.
	/// </summary>
	private const float NoUnitsDefeatCheckInterval = 60f;

	public InputDateTime missionStartTime = new InputDateTime
	{
		year = 1861,
		month = 1,
		day = 1
	};

	public Goal win;

	public Goal loss;

	/// <summary>
	/// When true, UpdateState tests the loss goal before the win goal, so loss wins when both hold.
	/// </summary>
	public bool checkStopFirst;

	[ObjectivePoint]
	public string[] activeObjectives;

	public bool overrideTime;

	[FormerlySerializedAs ("resetMorale")]
	public bool resetMoraleAndRefuelAmmunition;

	public AIGoal[] aiObjectives;

	public bool finishDay;

	public bool resetUnitPosition;

	public GameObject deploymentMap;

	/// <summary>
	/// Time since mission start before having no units left can end the mission; Activate also uses
	/// it, scaled, as the first scheduling delay.
	/// </summary>
	[SerializeField]
	[Tooltip ("In seconds")]
	private float noUnitsDefeatDelay = 500f;

	[SerializeField]
	private LocalizedString deploymentName;

	[SerializeField]
	private LocalizedString deploymentDescription;

	[SerializeField]
	private LocalizedString continueMessage;

	[ContextMenuItem ("Create and Copy from the last", "CreateAndCopy")]
	public List<AIFortifications> aiFortifications = new List<AIFortifications>();

	[NonSerialized]
	public EState state = EState.None;

	/// <summary>
	/// Inspector context-menu action that appends an aiFortifications entry whose settings copy the
	/// last entry's settings and whose fortification is left unset. It needs at least one existing
	/// entry.
	/// </summary>
	[UsedImplicitly]
	private void CreateAndCopy()
	{
		AIFortifications aiFortifications = new AIFortifications();
		AIFortifications aIFortifications = this.aiFortifications[this.aiFortifications.Count - 1];
		this.aiFortifications.Add(aiFortifications);
		aiFortifications.aiSettings = new Fortification.AISettings(aIFortifications.aiSettings);
	}

	/// <summary>
	/// Returns the localized text through LocalizedString's conversion to string.
	/// </summary>
	public string DeploymentName
	{
		get
		{
			return deploymentName;
		}
	}

	public string DeploymentDescription
	{
		get
		{
			return deploymentDescription;
		}
	}

	public string ContinueMessage
	{
		get
		{
			return continueMessage;
		}
	}

	public void Activate()
	{
		ITopPanelTimer arg = win.Activate();
		ITopPanelTimer arg2 = loss.Activate();
		// When both goals offer a timer, the one with fewer seconds left is shown; on a tie the
		// win goal's timer is used.
		if (arg == null)
		{
			if (arg2 != null)
			{
				arg2.InitUI();
			}
		}
		else if (arg2 == null)
		{
			arg.InitUI();
		}
		else
		{
			((arg.LeftSeconds > arg2.LeftSeconds) ? arg2 : arg).InitUI();
		}
		base.gameObject.SetActive(value: true);
		InitAI();
		// Example: a delay of 500 and a ratio of 2 make the first check come after 250 seconds,
		// then one every 30.
		InvokeRepeating("UpdateNoUnitsDefeat", noUnitsDefeatDelay / Config.gameSettings.other.gameTimeRatio, NoUnitsDefeatCheckInterval / Config.gameSettings.other.gameTimeRatio);
	}

	public bool Active
	{
		get
		{
			return base.gameObject.activeSelf;
		}
	}

	/// <summary>
	/// Initializes all AI goals, applies the matching settings at once, then reapplies them every
	/// 30 seconds.
	/// </summary>
	private void InitAI()
	{
		for (int num = aiObjectives.Length - 1; num >= 0; num--)
		{
			aiObjectives[num].Init();
		}
		UpdateAI();
		InvokeRepeating("UpdateAI", 30f, 30f);
	}

	/// <summary>
	/// Opens the general page and enters deployment mode if the player can place units; otherwise
	/// the mission starts right away.
	/// </summary>
	public void CutSceneFinished()
	{
		MonoBehaviourSingleton<BattleUIController>.instance.CurrentPage = BattleUIController.EPage.General;
		if (IsManualDeploymentAvailable)
		{
			MonoBehaviourSingleton<BattleUIController>.instance.pages.general.Mode = RootController.EMode.Deployment;
		}
		else
		{
			BattleLogic.instance.missionManager.RunCurrentMission();
		}
	}

	public bool IsManualDeploymentAvailable
	{
		get
		{
			// Manual deployment exists only in campaign and own battles, and only when a child
			// spawn area's corps is present and can spawn there.
			if (RuntimeVars.startMode != EStartMode.CampaignBattle && RuntimeVars.startMode != EStartMode.OwnBattle)
			{
				return false;
			}
			ManualSpawnArea[] componentsInChildren = GetComponentsInChildren<ManualSpawnArea>();
			for (int num = componentsInChildren.Length - 1; num >= 0; num--)
			{
				ManualSpawnArea manualSpawnArea = componentsInChildren[num];
				CorpsController corpsController = BattleLogic.instance.missionManager.playerCorps[manualSpawnArea.corpsIndex];
				if (corpsController != null && ManualSpawnArea.IsAvailableToSpawn(corpsController))
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Pushes each entry's AI settings to its fortification and skips entries that have none.
	/// </summary>
	public void UdpateFortifications()
	{
		for (int i = 0; i < aiFortifications.Count; i++)
		{
			if (aiFortifications[i].fortification != null)
			{
				aiFortifications[i].fortification.currentAISettings = aiFortifications[i].aiSettings;
			}
		}
	}

	/// <summary>
	/// The first AI goal whose State holds sets the default commander's settings, so array order is
	/// priority. If none holds, the configured default AI settings apply.
	/// </summary>
	private void UpdateAI()
	{
		int num = aiObjectives.Length;
		for (int i = 0; i < num; i++)
		{
			AIGoal aIGoal = aiObjectives[i];
			if (aIGoal.State)
			{
				GOAP.AI.CommanderManager.instance.DefaultAI.Settings = aIGoal.aiSettings;
				return;
			}
		}
		GOAP.AI.CommanderManager.instance.DefaultAI.Settings = Config.gameSettings.ai.defaultAI;
	}

	/// <summary>
	/// Does nothing when already inactive, so a second call has no effect. Otherwise it cancels
	/// both repeated invokes, disables the object and deactivates the goals.
	/// </summary>
	public void Deactivate()
	{
		if (base.gameObject.activeSelf)
		{
			CancelInvoke("UpdateAI");
			CancelInvoke("UpdateNoUnitsDefeat");
			base.gameObject.SetActive(value: false);
			win.Deactivate();
			loss.Deactivate();
		}
	}

	public void UpdateState()
	{
		// Having no units left means defeat before either goal is looked at. Otherwise
		// checkStopFirst decides which goal is tested first, and so which one wins when both hold.
		if (CheckNoUnitsDefeat())
		{
			state = EState.Defeat;
		}
		else if (checkStopFirst)
		{
			if (loss.State)
			{
				state = EState.Defeat;
			}
			else if (win.State)
			{
				state = EState.Victory;
			}
			else
			{
				state = EState.None;
			}
		}
		else if (win.State)
		{
			state = EState.Victory;
		}
		else
		{
			state = ((!loss.State) ? EState.None : EState.Defeat);
		}
	}

	/// <summary>
	/// Scheduled check that flags the mission manager's state as dirty once the player has no units
	/// left.
	/// </summary>
	private void UpdateNoUnitsDefeat()
	{
		if (CheckNoUnitsDefeat())
		{
			BattleLogic.instance.missionManager.MarkMissionStateDurty();
		}
	}

	private bool CheckNoUnitsDefeat()
	{
		// Never reports defeat before noUnitsDefeatDelay seconds have passed since mission start.
		if (BattleLogic.instance.missionManager.TimeSinceMissionStart <= noUnitsDefeatDelay)
		{
			return false;
		}
		UnitModel[] units = MonoBehaviourSingleton<UnitManager>.instance.units;
		for (int num = MonoBehaviourSingleton<UnitManager>.instance.unitsCount - 1; num >= 0; num--)
		{
			UnitModel unitModel = units[num];
			// Any player-side unit not marked to be ignored by this check keeps the mission going.
			if (unitModel.side == RuntimeVars.playerSide && !unitModel.IgnoreBySideLoseBrigadesMissionGoal)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Save layout: ushort version 0, then the win goal's record, then the loss goal's record.
	/// </summary>
	public byte[] GetData()
	{
		MemoryStream memoryStream = new MemoryStream();
		BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
		binaryWriter.Write((ushort)0);
		win.Write(binaryWriter);
		loss.Write(binaryWriter);
		return memoryStream.GetBuffer();
	}

	/// <summary>
	/// Restores goal state from GetData output and resumes the mission; unlike Activate, it sets up
	/// no timer UI.
	/// </summary>
	public void Activate(byte[] missionData)
	{
		MemoryStream input = new MemoryStream(missionData);
		BinaryReader binaryReader = new BinaryReader(input);
		ushort num = binaryReader.ReadUInt16();
		switch (num)
		{
		case 0:
			LoadCurrent(binaryReader);
			break;
		default:
			throw new Exception("Not supported save version " + num);
		}
		base.gameObject.SetActive(value: true);
		InitAI();
		// After a restore, the first no-units check comes after one check interval rather than
		// noUnitsDefeatDelay; CheckNoUnitsDefeat still compares the time since mission start.
		InvokeRepeating("UpdateNoUnitsDefeat", NoUnitsDefeatCheckInterval / Config.gameSettings.other.gameTimeRatio, NoUnitsDefeatCheckInterval / Config.gameSettings.other.gameTimeRatio);
		CutSceneContent componentInChildren = GetComponentInChildren<CutSceneContent>();
		if (componentInChildren != null)
		{
			UnityEngine.Object.Destroy(componentInChildren.gameObject);
		}
	}

	/// <summary>
	/// Reads win before loss, matching the order GetData writes them.
	/// </summary>
	private void LoadCurrent(BinaryReader r)
	{
		win.Activate(r);
		loss.Activate(r);
	}
}

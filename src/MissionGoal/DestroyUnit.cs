/*
 * Completes when the tracked unit's HP falls below 30 percent of its maximum. The template's
 * string ID is reserved as a numeric ID on activation and after load. Each frame Update looks the
 * unit up, checks its health and refreshes the optional text HUD. The unit's own map position is
 * reported only while it is visible to the enemy.
 */
using System;
using System.IO;
using UI.Battle.General.MissionGoal;
using UnityEngine;

namespace MissionGoal
{
	public sealed class DestroyUnit : MissionGoal.Base
	{
	    const ushort VERSION = 0;

	    public UnitTemplate unit;
	    public RectTransform goalUI;

	    uint unitID;
	    TextMessage goalText;

	    public override void Activate()
	    {
		    base.Activate();
		
		    unitID = IDManager.instance.ReserveID(unit.StrId);
		
		    InitUI(goalUI);
		
		    if (hud != null)
		    {
			    goalText = hud as TextMessage;
			    UpdateGoalText(null);
		    }
	    }
	
	    void Update()
	    {
		    GOAP.UnitModel model = GOAP.UnitManager.instance.GetContainsUnit(unitID);
		
		    if (model != null)
		    {
			    // Example: 250 of 1000 HP gives 0.25, below 0.3, so the goal completes; this
			    // method never sets State back afterwards.
			    if (model.HP / model.MaxHP < 0.3f)
			    {
				    State = EState.Complete;
			    }
		
			    if (goalText != null)
			    {
				    UpdateGoalText(model);
			    }
		    }
	    }
	
	    void UpdateGoalText(GOAP.UnitModel model)
	    {
		    if (model == null)
		    {
			    goalText.Message = I2.Loc.ScriptLocalization.Get("Battle/MissionGoal/DestroyUnit/MessageLater");
		    }
		    else if (State == EState.Complete)
		    {
			    goalText.Message = I2.Loc.ScriptLocalization.Get("Battle/MissionGoal/DestroyUnit/MessageComplete").Replace("{[UNIT_NAME]}", model.Name);
		    }
		    else
		    {
			    goalText.Message = I2.Loc.ScriptLocalization.Get("Battle/MissionGoal/DestroyUnit/MessageInProgress").Replace("{[UNIT_NAME]}", model.Name);
		    }
	    }

		public override Vector2? Position
		{
			get
			{
				GOAP.UnitModel model = GOAP.UnitManager.instance.GetContainsUnit(unitID);
				// Falls back to the base position when the unit is missing or lacks
				// VisibleToEnemy, so the unit's location is given only while that state is set.
				if (model != null && model.State(EUnitState.VisibleToEnemy))
				{
					return model.PositionV2;
				}
				return base.Position;
			}
		}

	    public override void Activate(BinaryReader r)
	    {
		    base.Activate(r);

		    var version = r.ReadUInt16();
		    switch(version)
		    {
			    case VERSION:
				    LoadCurrent(r);
				    break;
			    default:
				    throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + version);
		    }

		    // The ID is reserved again rather than saved, since only the version number is
		    // written.
		    unitID = IDManager.instance.ReserveID(unit.StrId);

		    InitUI(goalUI);
		    if(hud != null)
		    {
			    goalText = hud as TextMessage;
			    UpdateGoalText(null);
		    }
	    }

	    void LoadCurrent(BinaryReader r)
	    {
		
	    }

	    public override void Write(BinaryWriter w)
	    {
		    base.Write(w);

		    w.Write(VERSION);
	    }
    }
}

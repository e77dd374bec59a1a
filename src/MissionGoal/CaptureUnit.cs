/*
 * Completes when a unit created from the configured template is on the player's side. The
 * template's string ID is turned into a numeric ID on activation and again after load. Each frame
 * Update looks that ID up, sets Complete once the unit's side matches the player's and refreshes
 * the optional text HUD. Apart from the format version, nothing is saved.
 */
using System;
using System.IO;
using UI.Battle.General.MissionGoal;
using UnityEngine;

namespace MissionGoal
{
	public sealed class CaptureUnit : MissionGoal.Base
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
		    // Null while no unit with this ID is present; the goal then waits and keeps the
		    // initial text.
		    GOAP.UnitModel model = GOAP.UnitManager.instance.GetContainsUnit(unitID);
		
		    if (model != null)
		    {
			    if (model.side == RuntimeVars.playerSide)
			    {
				    // This method never sets State back, so the goal stays Complete even if the
				    // unit changes side again.
				    State = EState.Complete;
			    }
		
			    if (goalText)
			    {
				    UpdateGoalText(model);
			    }
		    }
	    }
	
	    void UpdateGoalText(GOAP.UnitModel model)
	    {
		    if (model == null)
		    {
			    // Shown until the unit is first found, since both activation paths pass null.
			    goalText.Message = I2.Loc.ScriptLocalization.Get("Battle/MissionGoal/CaptureUnit/MessageLater");
		    }
		    else if (State == EState.Complete)
		    {
			    goalText.Message = I2.Loc.ScriptLocalization.Get("Battle/MissionGoal/CaptureUnit/MessageComplete").Replace("{[UNIT_NAME]}", model.Name);
		    }
		    else
		    {
			    goalText.Message = I2.Loc.ScriptLocalization.Get("Battle/MissionGoal/CaptureUnit/MessageInProgress").Replace("{[UNIT_NAME]}", model.Name);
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

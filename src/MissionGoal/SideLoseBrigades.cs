/*
 * Periodically checks whether the configured side still has any counted units, setting the goal
 * Current if so and Complete if none remain. Checks are scheduled with InvokeRepeating, starting
 * after firstUpdateDelay and repeating every updateInterval, both divided by gameTimeRatio. When
 * capturePoints is set, the first switch to Complete hands every active objective point to the
 * opposite side.
 */
using System.IO;
using UnityEngine;

namespace MissionGoal
{
	public sealed class SideLoseBrigades : MissionGoal.Base
	{
	    const float updateInterval = 10;
	    const ushort VERSION = 0;

	    [SerializeField]
	    ESide side;
	    [SerializeField]
	    bool capturePoints;
	    [SerializeField]
	    float firstUpdateDelay = 300f;

	    public override void Activate()
	    {
		    base.Activate();

		    // Example: with a ratio of 10, the first check comes after 300 / 10 = 30 seconds, then
		    // one every 10 / 10 = 1 second.
		    InvokeRepeating("CalcState", firstUpdateDelay / Config.gameSettings.other.gameTimeRatio, updateInterval / Config.gameSettings.other.gameTimeRatio);
	    }
	
	    void CalcState()
	    {
		    GOAP.UnitModel[] units = GOAP.UnitManager.instance.units;
		    for (var i = GOAP.UnitManager.instance.unitsCount - 1; i >= 0; --i)
		    {
			    GOAP.UnitModel unit = units[i];
			    // One counted unit of the side keeps the goal Current; units flagged
			    // IgnoreBySideLoseBrigadesMissionGoal do not count.
			    if (unit.side == side && !unit.IgnoreBySideLoseBrigadesMissionGoal)
			    {
				    State = EState.Current;
				    return;
			    }
		    }
		    State = EState.Complete;
	    }

	    public override void Deactivate()
	    {
		    CancelInvoke("CalcState");
		    base.Deactivate();
	    }
	
	    public override EState State
	    {
		    set
		    {
			    // Points are captured only on the transition into Complete, not on repeated
			    // Complete assignments.
			    if (capturePoints && base.State != EState.Complete && value == EState.Complete)
			    {
				    ESide side = this.side.Opposite();
				    System.Collections.Generic.List<MapPoint.ObjectivePoint> points = MapPoint.ObjectivesManager.instance.activePoints;
				    for (int i = points.Count - 1; i >= 0; --i)
				    {
					    points[i].Capture(side);
				    }
			    }
			    base.State = value;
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

		    // Resumes the schedule after a load with the first delay that remains, never less than
		    // one interval: after 420 s of mission, max(300 − 420, 10) gives 10.
		    float firstTime = Mathf.Max(firstUpdateDelay - BattleLogic.instance.missionManager.TimeSinceMissionStart, updateInterval);
		    InvokeRepeating("CalcState", firstTime / Config.gameSettings.other.gameTimeRatio, updateInterval / Config.gameSettings.other.gameTimeRatio);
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

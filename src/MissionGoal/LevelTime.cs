/*
 * Completes once battle time reaches the DateTime built from the configured time, checked each
 * frame.
 */
using System;
using System.IO;
using UnityEngine;

namespace MissionGoal
{
	public sealed class LevelTime : MissionGoal.Base
	{
	    const ushort VERSION = 0;

	    public InputDateTime time;

	    DateTime finishTime;

	    public override void Activate()
	    {
		    base.Activate();

		    // Computed from the configuration on both activation paths rather than saved, so a
		    // load rebuilds the same deadline.
		    finishTime = time.GetDateTime;
	    }
	
	    void Update ()
	    {
		    // Compares full DateTime values, so the date counts as well as the time of day.
		    if(BattleLogic.instance.BattleTime >= finishTime)
		    {
			    State = EState.Complete;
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

		    finishTime = time.GetDateTime;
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

/*
 * Completes once the battle's time of day reaches the configured hour and minute, checked each
 * frame; only the version is saved.
 */
using System;
using System.IO;
using UnityEngine;

namespace MissionGoal
{
	public sealed class EndOfDay : MissionGoal.Base
	{
	    const ushort VERSION = 0;

	    public InputDateTime endOfDayTime;

		void Update()
		{
			var time = BattleLogic.instance.BattleTime;
			// Compares time of day only, ignoring the date: for 18:30, 18:29 stays open while
			// 18:30 and 19:05 complete.
			if (time.Hour > endOfDayTime.hour || (time.Hour == endOfDayTime.hour && time.Minute >= endOfDayTime.minute))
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
	    }

	    void LoadCurrent(BinaryReader r)
	    {
		
	    }

	    public override void Write(BinaryWriter w)
	    {
		    base.Write(w);

		    w.Write(VERSION);
	    }

	    [Serializable]
	    public struct InputDateTime
	    {
		    /// <summary>
		    /// Hour 0–23 and minute 0–59, as limited in the inspector.
		    /// </summary>
		    [Range(0f, 23f)]
		    public int hour;
		    [Range(0f, 59f)]
		    public int minute;
	    }
    }
}

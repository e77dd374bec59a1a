/*
 * Inspector-editable calendar date and time that saves as a version number followed by six ints,
 * and converts to System.DateTime.
 */
using System;
using System.IO;
using UnityEngine;


[Serializable]
public struct InputDateTime
{
	const	ushort						VERSION							= 0;
	
	/// <summary>
	/// Range only limits the inspector sliders. Day 31 in month 2 still passes here, and then
	/// GetDateTime throws ArgumentOutOfRangeException.
	/// </summary>
	[Range(1f, 9999f)]		public	int		year;
	[Range(1f, 12f)]		public	int		month;
	[Range(1f, 31f)]		public	int		day;
	[Range(0f, 23f)]		public	int		hour;
	[Range(0f, 59f)]		public	int		minute;
	[Range(0f, 59f)]		public	int		second;
	
	/// <summary>
	/// Only version 0 is accepted. The six ints are read in the same order Write puts them.
	/// </summary>
	public	InputDateTime(BinaryReader r)
	{
		ushort v			= r.ReadUInt16();
		
		switch(v)
		{
			case VERSION:
			year= r.ReadInt32();
			month= r.ReadInt32();
			day= r.ReadInt32();
			hour= r.ReadInt32();
			minute= r.ReadInt32();
			second= r.ReadInt32();
			break;
			default: throw new Save.NotSupportedVersion("Not supported " + typeof(InputDateTime) + " version " + v);
		}
	}
	
	public System.DateTime GetDateTime
	{
		get { return new System.DateTime(year, month, day, hour, minute, second);}
	}
	
	public	void	Write(BinaryWriter w)
	{
		w.Write(VERSION);
		
		w.Write(year);
		w.Write(month);
		w.Write(day);

        w.Write(hour);
        w.Write(minute);
        w.Write(second);
	}
}

/*
 * Hands out numeric IDs from a running counter and keeps string-to-ID records, so a name always
 * gets back the number first reserved for it. Its state is a Data object that is copied on the way
 * in and out. Data and each record are written with a leading 2-byte version, and the readers
 * accept only version 0. Init must run before the static instance is used.
 */
using System.IO;
using UnityEngine;

public class IDManager
{
	public struct HistoricalIDRec
	{
		private const ushort VERSION = 0;
		
		public string strId;
		public uint id;

		/// <summary>
		/// The version is read as UInt16 to match Write, where the ushort VERSION selects the
		/// 2-byte overload.
		/// </summary>
		public HistoricalIDRec(BinaryReader r)
		{
			ushort storedVersion = r.ReadUInt16();
			switch (storedVersion)
			{
				case VERSION:
					strId = r.ReadString();
					id = r.ReadUInt32();
					break;
				default:
					throw new System.Exception("Not supported save version " + storedVersion);
			}
		}
		
		public void Write(BinaryWriter w)
		{
			w.Write(VERSION);
			
			w.Write(strId);
			w.Write(id);
		}
	}
	
	public class Data
	{
		private const ushort VERSION = 0;
		
		public uint nextID;
		public HistoricalIDRec[] historicalID;
		public int historicalIDCount;

		/// <summary>
		/// A fresh table has room for 300 records and grows by 200 each time it fills.
		/// </summary>
		public Data()
		{
			historicalID = new HistoricalIDRec[300];
			historicalIDCount = 0;
		}

		/// <summary>
		/// Copies exactly historicalIDCount records, so the clone's array is full and the next new
		/// string resizes it; records are structs and are copied by value.
		/// </summary>
		public Data(Data cloneObject)
		{
			nextID = cloneObject.nextID;
			historicalIDCount = cloneObject.historicalIDCount;
			historicalID = new HistoricalIDRec[historicalIDCount];

			for (var idx = 0; idx < historicalIDCount; idx++)
			{
				historicalID[idx] = cloneObject.historicalID[idx];
			}
		}
		
		public Data(BinaryReader r)
		{
			ushort storedVersion = r.ReadUInt16();
			switch (storedVersion)
			{
				case VERSION:
					LoadCurrent(r);
					break;
				default:
					throw new System.Exception("Not supported save version " + storedVersion);
			}
		}
		
		private void LoadCurrent(BinaryReader r)
		{
			nextID = r.ReadUInt32();
			historicalIDCount = r.ReadInt32();
			historicalID = new HistoricalIDRec[historicalIDCount];
			for (var idx = 0; idx < historicalIDCount; idx++)
			{
				historicalID[idx] = new HistoricalIDRec(r);
			}
		}
		
		/// <summary>
		/// Only the used records are written, after the count that LoadCurrent uses to size its
		/// array.
		/// </summary>
		public void Write(BinaryWriter w)
		{
			w.Write(VERSION);
			
			w.Write(nextID);
			w.Write(historicalIDCount);

			for (var idx = 0; idx < historicalIDCount; idx++)
			{
				historicalID[idx].Write(w);
			}
		}
	}
	
	public const uint InvalidID = 0xFFFFFFFF;
	public static IDManager instance;
	
	private Data data;
	
	/// <summary>
	/// Copying means later changes to the caller's object don't reach the manager.
	/// </summary>
	public IDManager(Data data)
	{
		this.data = new Data(data);
	}
	
	public static void Init(Data data)
	{
		instance = new IDManager(data);
		Debug.Log("IDManager <color=green> Inited </color>");
	}
	
	public Data GetData()
	{
		return new Data(data);
	}
	
	public void Destroy()
	{
		instance = null;
	}
	
	/// <summary>
	/// Returns the counter and then increments it, so the first ID handed out equals the loaded
	/// nextID.
	/// </summary>
	public uint ReserveID()
	{
		return data.nextID++;
	}

	/// <summary>
	/// A known string returns its recorded ID, so repeated calls give one ID; otherwise a new ID is
	/// reserved and the pair is appended.
	/// </summary>
	public uint ReserveID(string strId)
	{
		var id = GetId(strId);
		if (id != InvalidID)
			return id;
		
		id = ReserveID();

		if (data.historicalIDCount == data.historicalID.Length)
		{
			System.Array.Resize(ref data.historicalID, data.historicalIDCount + 200);
		}
		data.historicalID[data.historicalIDCount++] = new HistoricalIDRec {strId = strId, id = id};
		return id;
	}

	/// <summary>
	/// Linear scan that returns the first match, or InvalidID.
	/// </summary>
	public uint GetId(string strId)
	{
		for (var idx = 0; idx < data.historicalIDCount; idx++)
		{
			if (data.historicalID[idx].strId == strId)
				return data.historicalID[idx].id;
		}
		
		return InvalidID;
	}

	/// <summary>
	/// Returns the first record with this ID, or an empty string when none has it.
	/// </summary>
	public string GetStrId(uint id)
	{
		for (var idx = 0; idx < data.historicalIDCount; idx++)
		{
			if (data.historicalID[idx].id == id)
				return data.historicalID[idx].strId;
		}
		
		return string.Empty;
	}
}

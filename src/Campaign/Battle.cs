/*
 * A campaign battle record holding its settings, its result and its optional end-of-battle stats.
 * It can be built from settings, cloned deeply, or read from and written to a versioned binary
 * stream.
 */
using System.IO;

namespace Campaign
{
	public class Battle
	{
		const ushort VERSION = 1;
		public BattleSettings battleSettings;
		public EBattleResult result;
		public BattleStats stats;

		public Battle()
		{
			battleSettings = new BattleSettings();
			result = EBattleResult.None;
		}

		/// <summary>
		/// Deep copy: settings and stats (when present) are new objects, so editing the clone
		/// leaves the source alone.
		/// </summary>
		public Battle(Battle cloneObject)
		{
			battleSettings = new BattleSettings(cloneObject.battleSettings);
			result = cloneObject.result;
			if (cloneObject.stats != null)
				stats = new BattleStats(cloneObject.stats);
		}

		public Battle(BattleSettings settings)
		{
			battleSettings = new BattleSettings(settings);
			result = EBattleResult.None;
		}

		public Battle(HistoricalBattleSettings settings)
		{
			battleSettings = new BattleSettings(settings);
			result = EBattleResult.None;
		}

		public Battle(BinaryReader r)
		{
			ushort version = r.ReadUInt16();
			switch (version)
			{
				case 1:
					LoadCurrent(r);
					break;
				default:
					throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + version);
			}
		}

		void LoadCurrent(BinaryReader r)
		{
			battleSettings = new BattleSettings(r);
			result = (EBattleResult)r.ReadInt32();
			// A boolean flag comes before the stats, so a battle without stats reads back with
			// stats left null.
			bool hasStats = r.ReadBoolean();
			if (hasStats)
				stats = new BattleStats(r);
		}

		public void Write(BinaryWriter w)
		{
			// The write order here must stay the same as the order LoadCurrent reads.
			w.Write(VERSION);
			battleSettings.Write(w);
			w.Write((int)result);
			bool hasStats = stats != null;
			w.Write(hasStats);
			if (hasStats) 
				stats.Write(w);
		}
	}
}

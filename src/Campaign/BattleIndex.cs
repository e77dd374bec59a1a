/*
 * Points to a battle in the campaign by stage, battle type and, for secondary battles only, a
 * battle index. It is saved with a version prefix.
 */
using System;
using System.IO;

namespace Campaign
{
	[Serializable]
	public struct BattleIndex
	{
		const ushort VERSION = 0;

		public int stageIndex;
		public EBattleType battleType;
		public int battleIndex;

		public BattleIndex(BinaryReader r)
		{
			ushort version = r.ReadUInt16();
			switch (version)
			{
				case 0:
					stageIndex = r.ReadInt32();
					battleType = (EBattleType)r.ReadInt32();
					// battleIndex is only stored for secondary battles; for every other type it
					// reads back as 0.
					battleIndex = battleType == EBattleType.Secondary ? r.ReadInt32() : 0;
					break;
				default:
					throw new Save.NotSupportedVersion("Not supported " + typeof(BattleIndex) + " version " + version);
			}
		}

		public void Write(BinaryWriter w)
		{
			w.Write(VERSION);
			w.Write(stageIndex);
			w.Write((int)battleType);
			if (battleType == EBattleType.Secondary)
				w.Write(battleIndex);
		}
	}
}

/*
 * Stores one correction coefficient for reward adaptation. It can be cloned and saved as a version
 * 0 record.
 */
using System.IO;

namespace Campaign
{
	public class RewardAdaptation
	{
		const ushort VERSION = 0;

		public float correctionCoefficient;

		#region constructor
		public RewardAdaptation(RewardAdaptation cloneObject)
		{
			correctionCoefficient = cloneObject.correctionCoefficient;
		}

		public RewardAdaptation()
		{

		}

		public RewardAdaptation(BinaryReader r)
		{
			ushort version = r.ReadUInt16();
			switch (version)
			{
				case 0:
					LoadCurrent(r);
					break;
				default:
					throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + version);
			}
		}

		void LoadCurrent(BinaryReader r)
		{
			// The layout is a single float after the version, matching Write.
			correctionCoefficient = r.ReadSingle();
		}
		#endregion constructor

		#region Save/Load
		public void Write(BinaryWriter w)
		{
			w.Write(VERSION);
			w.Write(correctionCoefficient);
		}
		#endregion Save/Load
	}
}

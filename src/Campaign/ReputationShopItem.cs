/*
 * A reputation shop entry giving an item type, a count, an optional asset and a cost. It can be
 * cloned and saved with a version prefix.
 */
using System;
using System.IO;
using UnityEngine;

namespace Campaign
{
	[Serializable]
	public class ReputationShopItem
	{
		const ushort VERSION = 0;

		public EReputationShopItemType type;
		public int count;

		public PathAsset asset;

		public int cost;

		#region constructor
		public ReputationShopItem()
		{
		}

		public ReputationShopItem(ReputationShopItem cloneObject)
		{
			type = cloneObject.type;
			count = cloneObject.count;
			// The clone keeps a reference to the same asset.
			asset = cloneObject.asset;
			cost = cloneObject.cost;
		}

		public ReputationShopItem(BinaryReader r)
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
			type = (EReputationShopItemType)r.ReadInt32();
			count = r.ReadInt32();
			string filePath = r.ReadString();
			// An empty path stands for no asset; Write produces it when asset is null.
			asset = string.IsNullOrEmpty(filePath) ? null : Resources.Load<PathAsset>(filePath);
			cost = r.ReadInt32();
		}
		#endregion constructor

		public void Write(BinaryWriter w)
		{
			w.Write(VERSION);
			w.Write((int)type);
			w.Write(count);
			w.Write(asset != null ? asset.assetPath : string.Empty);
			w.Write(cost);
		}
	}
}

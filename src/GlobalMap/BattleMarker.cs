/*
 * A map marker for one campaign battle. On its first Init it creates a HUD copied from the shared
 * template, and it forwards its visibility state to that HUD.
 */
using Campaign;
using I2.Loc;
using UnityEngine;

namespace GlobalMap
{
	public class BattleMarker: MonoBehaviour
	{
		public enum EState
		{
			Hidden,
			Available,
			Selected
		}

		public LocalizedString header;

		private Battle battle;
		private EBattleType battleType;
		private MarkerHUD hud;

		public void Init( Battle battle, EBattleType battleType )
		{
			this.battle = battle;
			this.battleType = battleType;

			// Re-initializing reuses the existing HUD instead of cloning the template again.
			if( hud == null )
			{
				CreateHUD();
			}
			hud.Init( this );
		}

		private void CreateHUD()
		{
			RectTransform hudPrefab = MonoBehaviourSingleton<RootController>.instance.markerHUD;

			RectTransform instance = Instantiate( hudPrefab );
			// The clone is placed beside the template under the same parent, without keeping world
			// position.
			instance.SetParent( hudPrefab.parent, false );

			hud = instance.GetComponent<MarkerHUD>();
		}

		public EState State
		{
			get
			{
				return hud.State;
			}
			// Before Init has created a HUD, setting the state does nothing.
			set
			{
				if( hud != null )
				{
					hud.State = value;
				}
			}
		}

		public Battle Battle
		{
			get { return battle; }
		}

		public EBattleType BattleType
		{
			get { return battleType; }
		}
	}
}

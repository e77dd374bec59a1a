/*
 * One row of the battle-end unit table. Init converts a brigade's data into display values, picks
 * the kind icon, and fills the text fields. The getters expose the same values for sorting.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.Window.BattleEnd.Units
{
	public class UnitElement: MonoBehaviour
	{
		[SerializeField] private Image kindImage;
		[SerializeField] private Text nameValueText;
		[SerializeField] private Text soldiersValueText;
		[SerializeField] private Text killsValueText;
		[SerializeField] private Text lossesValueText;

		private ESide side;
		private EUnitKind kind;
		private string brigadeName;
		private int currentSoldiers;
		private int maxSoldiers;
		private int kills;
		private int losses;

		public void Init( BrigadeModelInitData brigade )
		{
			side = brigade.Side;
			kind = brigade.Kind;
			brigadeName = brigade.Name;
			currentSoldiers = brigade.IntHP;
			// Max soldiers are rounded up. For example, maxHP 499.2 becomes 500.
			maxSoldiers = Mathf.CeilToInt( brigade.maxHP );
			BrigadeModelInitData prevBrigade = PlayerController.instance.GetBrigade( brigade.id );
			// Kills are this battle's damage only: totals minus the player's earlier copy of the
			// brigade, floored. For example, 300.2 - 120.5 = 179.7 becomes 179. Without an earlier
			// copy, the whole total counts.
			kills = Mathf.FloorToInt( prevBrigade != null ? brigade.totalInflictedDamage - prevBrigade.totalInflictedDamage : brigade.totalInflictedDamage );
			// Losses equal max minus current. For example, 500 - 320 gives 180.
			losses = maxSoldiers - currentSoldiers;

			string path = string.Empty;
			// The icon name is the kind then the side, prefixed with capture_ for captured
			// brigades and loaded from GUI/Textures/Hud.
			path += kind.ToString();
			path += side;
			if( brigade.IsCaptured )
			{
				path = "capture_" + path;
			}
			path = "GUI/Textures/Hud/" + path;
			kindImage.sprite = Resources.Load<Sprite>( path );

			nameValueText.text = brigadeName;
			// Shown as current with the maximum in brackets.
			soldiersValueText.text = currentSoldiers + " (" + maxSoldiers + ")";
			killsValueText.text = kills.ToString();
			lossesValueText.text = losses.ToString();
		}

		public ESide Side
		{
			get { return side; }
		}

		public EUnitKind Kind
		{
			get { return kind; }
		}

		public string BrigadeName
		{
			get { return brigadeName; }
		}

		public int CurrentSoldiers
		{
			get { return currentSoldiers; }
		}

		public int MaxSoldiers
		{
			get { return maxSoldiers; }
		}

		public int Kills
		{
			get { return kills; }
		}

		public int Losses
		{
			get { return losses; }
		}
	}
}

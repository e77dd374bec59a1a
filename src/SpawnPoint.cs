/*
 * Base spawn point that ties a unit template to availability rules by difficulty and start mode.
 */
using UnityEngine;

public abstract class SpawnPoint : MonoBehaviour
{
	public UnitTemplate unit;

	public bool availableInCampaign;

	public bool availableAfterCampaign;

	[BitMask(typeof(EDifficulty))]
	public EDifficulty difficultyOptions = 
		EDifficulty.Easy | EDifficulty.Normal | EDifficulty.Hard | EDifficulty.Ultimate | EDifficulty.NoAdaptation;

	public bool Available
	{
		get
		{
			// Unavailable when the GameObject itself is inactive or the current difficulty bit is
			// missing from the mask; in own and campaign battles a player-side unit also needs
			// availableInCampaign.
			if (!gameObject.activeSelf || (difficultyOptions & RuntimeVars.difficultyLevel) == 0)
			{
				return false;
			}
			switch (RuntimeVars.startMode)
			{
				case EStartMode.OwnBattle:
				case EStartMode.CampaignBattle:
					if (!availableInCampaign && unit.entity.properties.side == RuntimeVars.playerSide)
					{
						return false;
					}
					break;
			}
			return true;
		}
	}
}

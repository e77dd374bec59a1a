/*
 * Describes a division asset as a list of brigade templates and derives its stats from them. HP is
 * the sum of the brigades' hp. Every other stat is an average weighted by each brigade's hp, and
 * null entries are skipped. SaveInCamp, Contains and AddUnits pass through to the brigades;
 * AddUnits then hands the division controller from the army order to BattleController.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Division", menuName = "Asset/Predefined/Division")]
public class DivisionTemplate : UnitTemplate
{
	public override float HP
	{
		get
		{
			float hp = 0;
			for (int i = brigades.Length - 1; i >= 0; i--)
			{
				BrigadeTemplate brigade = brigades[i];
				if (brigade != null)
					hp += brigade.hp;
			}
			return hp;
		}
	}

	public override float Efficiency
	{
		get
		{
			// Weighted mean: efficiency 1 at hp 100 and efficiency 4 at hp 300 give (100 + 1200) /
			// 400 = 3.25. If there are no non-null brigades, or their total hp is 0, the float
			// division is 0/0 and gives NaN.
			float res = 0;
			float denom = 0;
			for (int i = brigades.Length - 1; i >= 0; i--)
			{
				BrigadeTemplate brigade = brigades[i];
				if (brigade != null)
				{
					res += brigade.efficiency * brigade.hp;
					denom += brigade.hp;
				}
			}
			return res / denom;
		}
	}

	public override float Morale
	{
		get
		{
			float res = 0;
			float denom = 0;
			for (int i = brigades.Length - 1; i >= 0; i--)
			{
				BrigadeTemplate brigade = brigades[i];
				if (brigade != null)
				{
					res += brigade.morale * brigade.hp;
					denom += brigade.hp;
				}
			}
			return res / denom;
		}
	}

	public override float Firearms
	{
		get
		{
			float res = 0;
			float denom = 0;
			for (int i = brigades.Length - 1; i >= 0; i--)
			{
				BrigadeTemplate brigade = brigades[i];
				if (brigade != null)
				{
					res += brigade.firearms * brigade.hp;
					denom += brigade.hp;
				}
			}
			return res / denom;
		}
	}

	public override float Melee
	{
		get
		{
			float res = 0;
			float denom = 0;
			for (int i = brigades.Length - 1; i >= 0; i--)
			{
				BrigadeTemplate brigade = brigades[i];
				if (brigade != null)
				{
					res += brigade.melee * brigade.hp;
					denom += brigade.hp;
				}
			}
			return res / denom;
		}
	}

	public override float Stamina
	{
		get
		{
			float res = 0;
			float denom = 0;
			for (int i = brigades.Length - 1; i >= 0; i--)
			{
				BrigadeTemplate brigade = brigades[i];
				if (brigade != null)
				{
					res += brigade.stamina * brigade.hp;
					denom += brigade.hp;
				}
			}
			return res / denom;
		}
	}

	/// <summary>
	/// Priority uses the same hp weighting, so a larger brigade pulls the division's value toward
	/// its own.
	/// </summary>
	public override float Priority
	{
		get
		{
			float res = 0;
			float denom = 0;
			for (int i = brigades.Length - 1; i >= 0; i--)
			{
				BrigadeTemplate brigade = brigades[i];
				if (brigade != null)
				{
					res += brigade.priority * brigade.hp;
					denom += brigade.hp;
				}
			}
			return res / denom;
		}
	}

	public OfficerTemplate officer;

	/// <summary>
	/// Starts as an empty array so the loops run on an asset with no brigades assigned; entries may
	/// still be null.
	/// </summary>
	public BrigadeTemplate[] brigades = new BrigadeTemplate[0];

	public override void SaveInCamp()
	{
		for (int i = brigades.Length - 1; i >= 0; i--)
		{
			BrigadeTemplate brigade = brigades[i];
			if (brigade != null)
				brigade.SaveInCamp();
		}
	}

	/// <summary>
	/// True for the division's own ID or for any ID a brigade accepts, including a brigade's scout
	/// ID.
	/// </summary>
	public override bool Contains(string strID)
	{
		if (strID == StrId)
			return true;
		for (int i = brigades.Length - 1; i >= 0; i--)
		{
			var brigade = brigades[i];
			if (brigade != null && brigade.Contains(strID))
			{
				return true;
			}
		}
		return false;
	}

	public override void AddUnits(List<UnitModelInitData> oldUnits, List<UnitModelInitData> newUnits)
	{
		// The brigades' battle units are created and placed in the order structure before the
		// division controller is fetched and passed on.
		for (int i = brigades.Length - 1; i >= 0; i--)
		{
			var brigade = brigades[i];
			if (brigade != null)
				brigade.InitBattleController();
		}
		uint divisionID = IDManager.instance.ReserveID(StrId);
		ESide side = Side;
		var divisionController = ArmyOrderController.instance.GetDivision(side, divisionID);
		BattleController.instance.AddDivision(divisionController, oldUnits, newUnits, true);
	}

	public override OfficerTemplate Officer
	{
		get
		{
			return officer;
		}
	}

}

/*
 * Turns the template's units into reinforcement entries appended to the caller's list.
 */
using System.Collections.Generic;
using GOAP;
using UnityEngine;

public class ReinforcementSpawnPoint : SpawnPoint
{
	public bool enableLimbering;

	public void AddUnits(List<Reinforcement.PrefabUnit> units)
	{
		List<UnitModelInitData> unitsInit = new List<UnitModelInitData>();
		var historicalInit = new List<UnitModelInitData>();
		unit.AddUnits(unitsInit, historicalInit);
		int unitCount = historicalInit.Count + unitsInit.Count;
		if (unitCount == 0)
		{
			return;
		}
        int i;

        // Historical units are placed at this point's position and yaw and use the limbering
        // setting, while regular units keep their own init data and never limber. Both lists are
        // walked backwards, historical first, and nothing is appended when the template yields no
        // units.
        for (i = historicalInit.Count - 1; i >= 0; i--)
        {
            UnitModelInitData historical = historicalInit[i];
            historical.position = transform.position;
            historical.rotation = transform.eulerAngles.y;
            units.Add(new Reinforcement.PrefabUnit { initData = historical, enableLimbering = enableLimbering });
        }
        for (i = unitsInit.Count - 1; i >= 0; i--)
        {
            units.Add(new Reinforcement.PrefabUnit { initData = unitsInit[i], enableLimbering = false });
        }
	}
}

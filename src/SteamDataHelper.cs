using Steamworks;
using UnityEngine;

/// <summary>
/// The player's Steam stats and achievements. Preloader makes the one instance after the licence
/// check passes; until then instance is null and nothing is recorded.
/// </summary>
public class SteamDataHelper
{
	public static SteamDataHelper instance;

	const string totalHoursStat = "TotalHours";

	public SteamDataHelper()
	{
		instance = this;
		SteamUserStats.RequestCurrentStats();
	}

	/// <summary>
	/// Hours played in total, as the Steam stat holds them; 0 when the stat can't be read.
	/// </summary>
	public int TotalHours()
	{
		int hours;
		if (!SteamUserStats.GetStat(totalHoursStat, out hours))
		{
			Debug.LogWarning("[Steamworks] Can't read stat " + totalHoursStat);
			return 0;
		}
		Debug.Log("Total hours.." + hours);
		return hours;
	}

	public void SetAchievement(string id)
	{
		if (SteamUserStats.SetAchievement(id) && SteamUserStats.StoreStats())
		{
			Debug.Log("[Steamworks] Achievement " + id);
		}
		else
		{
			Debug.LogWarning("[Steamworks] Can't store achievement " + id);
		}
	}
}

using UnityEngine;

/// <summary>
/// Analytics hits of the menus, camp and battles, handed to the GoogleAnalyticsV4 component that
/// GameLoader keeps in RuntimeVars.ga. Without that component no hit is made.
/// </summary>
public static class GAUtil
{
	const string camp = "Camp";

	public static void LogEvent(string category, string action, string label, long value)
	{
		if (RuntimeVars.ga != null)
			RuntimeVars.ga.LogEvent(category, action, label, value);
	}

	public static void LogScreen(string title)
	{
		if (RuntimeVars.ga != null)
			RuntimeVars.ga.LogScreen(title);
	}

	/// <summary>
	/// The category is the start mode, level data name and difficulty joined by underscores, as
	/// in the battle's Finish events.
	/// </summary>
	public static void SendStartBattle(Campaign.Battle battle)
	{
		LogEvent(RuntimeVars.startMode + "_" + battle.battleSettings.levelDataName + "_" + RuntimeVars.difficultyLevel, "Start", battle.battleSettings.sceneName, 1);
	}

	public static void SendBuyOfficer(float experience)
	{
		LogEvent(camp, "BuyOfficer", "Experience", (long)experience);
	}

	public static void SendBuyVeterans(int cost)
	{
		LogEvent(camp, "BuyVeterans", "Cost", cost);
	}

	public static void SendBuyWeapon(PlayerController.WeaponRec rec, int count)
	{
		LogEvent(camp, "BuyWeapon", rec.template.name, count);
	}

	public static void SendSellWeapon(PlayerController.WeaponRec rec, int count)
	{
		LogEvent(camp, "SellWeapon", rec.template.name, count);
	}

	public static void SendSkillSelected(BrigadeModelInitData unit, Skill.Template skill)
	{
		LogEvent(camp, "SkillSelected", unit.kind + "_" + skill.name, 1);
	}

	public static void SendCareer(string skill, int points)
	{
		LogEvent(camp, "Career", skill, points);
	}
}

using System.IO;
using System.Reflection;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Languages, terms and unit names from a Resources root of the test's own.</summary>
public class LocalizationTests : EngineTest
{
	class Standings : RegisterGlobalParameters
	{
		public override string GetParameterValue(string ParamName) => ParamName == "SIDE" ? "Austria" : ParamName == "SCORE" ? "3:1" : null;
	}

	public LocalizationTests()
	{
		string resources = Path.Combine(dataFolder, "Resources");
		Directory.CreateDirectory(Path.Combine(resources, "Localization"));
		File.WriteAllText(Path.Combine(resources, "Localization.json"), "{ \"languages\": [ \"English\", \"German\", \"Arabic\" ], \"terms\": { "
			+ "\"Battle/Won\": [ \"{[SIDE]} won the day\", \"{[SIDE]} hat gesiegt\", \"انتصر {[SIDE]}\" ], "
			+ "\"Battle/Score\": [ \"{[SIDE]} {[SCORE]} {[TURN]}\" ], \"Menu/Credits\": [ \"\", \"Abspann\" ] } }");
		File.WriteAllText(Path.Combine(resources, "Localization", "English.json"), UnitNames("Line infantry"));
		File.WriteAllText(Path.Combine(resources, "Localization", "German.json"), UnitNames("Linieninfanterie"));
		Resources.root = resources;
	}

	static string UnitNames(string line)
	{
		return "{ \"prefab\": { \"components\": [ { \"type\": \"Language\", \"fields\": { \"Groups\": [ { \"Keys\": [ \"Line\" ], \"Values\": [ \"" + line + "\" ] } ] } } ] } }";
	}

	static Text Localized(string term, string side)
	{
		var go = new GameObject(term);
		Text text = go.AddComponent<Text>();
		go.AddComponent<LocalizationParamsManager>().SetParameterValue("SIDE", side, false);
		go.AddComponent<Localize>().mTerm = term;
		return text;
	}

	[Fact]
	public void TheOptionsScreenSwitchesTheShownTextsToTheChosenLanguage()
	{
		Text won = Localized("Battle/Won", "Prussia");
		var panel = (UI.Shared.Options.Language)OptionsTests.Wire(typeof(UI.Shared.Options.Language), null, 0);
		typeof(UI.Shared.Options.Language).GetMethod("Init", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, null);
		Dropdown choice = OptionsTests.Field<Dropdown>(panel, "language");
		Assert.Equal("English", choice.captionText.text);

		choice.value = 1;
		Assert.True(panel.IsChanged);
		panel.Apply();

		Assert.Equal("German", LocalizationManager.CurrentLanguage);
		Assert.Equal("Prussia hat gesiegt", won.text);
	}

	[Fact]
	public void AMissingTermIsReportedAndNotInvented()
	{
		LocalizedString credits = "Menu/Credits";
		LocalizedString unknown = "Menu/Nothing";

		Assert.Equal("", (string)credits);
		Assert.Equal("", (string)unknown);
		Assert.Contains("missing term Menu/Credits in English", log.ToString());
		Assert.Contains("missing term Menu/Nothing in English", log.ToString());
	}

	[Fact]
	public void TheTextsOwnParametersComeBeforeGlobalOnesAndUnknownOnesStayAsWritten()
	{
		Text score = Localized("Battle/Score", "Prussia");
		new GameObject("Standings").AddComponent<Standings>();
		Assert.Equal("Prussia 3:1 {[TURN]}", score.text);

		score.GetComponent<LocalizationParamsManager>().SetParameterValue("SIDE", "Saxony");
		Assert.Equal("Saxony 3:1 {[TURN]}", score.text);
	}

	[Fact]
	public void ARightToLeftLanguageIsFlaggedAndAnUnknownOneLeavesTheLanguage()
	{
		SetLanguage set = new GameObject("Flag").AddComponent<SetLanguage>();
		Assert.False(LocalizationManager.IsRight2Left);

		set._Language = "Arabic";
		set.ApplyLanguage();
		Assert.True(LocalizationManager.IsRight2Left);

		set._Language = "Klingon";
		set.ApplyLanguage();
		Assert.Equal("Arabic", LocalizationManager.CurrentLanguage);
	}

	[Fact]
	public void AnUnfinishedLanguageTakesTheEnglishUnitNames()
	{
		Languages.Load("German");
		Assert.Equal("Linieninfanterie", Languages.GetValue(ELangFile.unitNames, "Line"));

		Languages.Load("French");
		Assert.Equal("Line infantry", Languages.GetValue(ELangFile.unitNames, "Line"));
		Assert.False(Languages.HasValue(ELangFile.unitNames, "Guard"));
		Assert.Equal("Guard", Languages.GetValue(ELangFile.unitNames, "Guard"));
	}
}

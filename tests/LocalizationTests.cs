/*
 * Checks language switching two ways: through the options screen's dropdown and Apply button, and
 * directly through Languages loading JSON files that the second test writes into a Resources
 * folder under dataFolder.
 */
using System.IO;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LocalizationTests : EngineTest
{
	[Fact]
	public void ChoosingTheSecondLanguageInTheOptionsSwitchesTheShownTexts()
	{
		MainMenuUIController menu = Scenes.BootToMainMenu();
		Transform buttons = menu.rightPanel.contentGO.transform;
		Text newCampaign = buttons.Find("NewCampaign").GetComponentInChildren<Text>();
		Assert.Equal("New campaign", newCampaign.text);

		Scenes.Click(buttons.Find("Options"));
		var screen = menu.pages.options.GetComponentInChildren<UI.Shared.Options.RootController>();
		Dropdown language = Scenes.Field<Dropdown>(screen.GetComponentInChildren<UI.Shared.Options.Language>(), "language");
		Assert.Equal("English", language.captionText.text);
		Scenes.Click(language);
		// Toggle index 1 is the list's second language, which the asserts below expect to be
		// German.
		Scenes.Click(language.GetComponentsInChildren<Toggle>()[1]);
		Scenes.Click(Scenes.Field<Button>(screen, "applyButton"));
		// Escape leaves the options page, and one frame later the New campaign label must be shown
		// again with the German text.
		Input.SetKey(KeyCode.Escape, true);
		Frames(1);

		Assert.Equal("German", LocalizationManager.CurrentLanguage);
		Assert.True(newCampaign.gameObject.activeInHierarchy);
		Assert.Equal("Neuer Feldzug", newCampaign.text);
		Assert.Equal("Spiel gespeichert", ScriptLocalization.Get("Shared/SaveGame/MessageGameSaved"));
	}

	[Fact]
	public void AnUnfinishedLanguageTakesTheEnglishUnitNames()
	{
		string resources = Path.Combine(dataFolder, "Resources");
		Directory.CreateDirectory(Path.Combine(resources, "Localization"));
		File.WriteAllText(Path.Combine(resources, "Localization", "English.json"), UnitNames("Line infantry"));
		File.WriteAllText(Path.Combine(resources, "Localization", "German.json"), UnitNames("Linieninfanterie"));
		// Pointing Resources.root at the new folder makes Languages read these two files.
		Resources.root = resources;

		Languages.Load("German");
		Assert.Equal("Linieninfanterie", Languages.GetValue(ELangFile.unitNames, "Line"));

		// No French file exists, so the value comes from the English file; a key missing there too
		// is returned as it stands, as Guard shows.
		Languages.Load("French");
		Assert.Equal("Line infantry", Languages.GetValue(ELangFile.unitNames, "Line"));
		Assert.False(Languages.HasValue(ELangFile.unitNames, "Guard"));
		Assert.Equal("Guard", Languages.GetValue(ELangFile.unitNames, "Guard"));
	}

	static string UnitNames(string line)
	{
		// Builds a prefab JSON whose Language component maps the single key Line to the given
		// name.
		return "{ \"prefab\": { \"components\": [ { \"type\": \"Language\", \"fields\": { \"Groups\": [ { \"Keys\": [ \"Line\" ], \"Values\": [ \"" + line + "\" ] } ] } } ] } }";
	}
}

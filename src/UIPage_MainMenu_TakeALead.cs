/*
 * Final campaign setup page, where the player names the commander. On enable it combines the
 * commander data chosen on three earlier pages, shows each stat and its derived bonuses, restores
 * the saved adviser toggle and shows the side's flag. Next packs the side's campaign template, the
 * commander and the name into start data, saves the adviser choice and starts the campaign.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIPage_MainMenu_TakeALead : UIPage_Base
{
	public Toggle advicerToggle;
	public Button applyButton;
	public InputField nameField;
	public UIPage_MainMenu_TakeALead_StatElement politics;
	public UIPage_MainMenu_TakeALead_StatElement economy;
	public UIPage_MainMenu_TakeALead_StatElement medicine;
	public UIPage_MainMenu_TakeALead_StatElement training;
	public UIPage_MainMenu_TakeALead_StatElement organization;
	public UIPage_MainMenu_TakeALead_StatElement logistics;
	public UIPage_MainMenu_TakeALead_StatElement reconnaissance;
	public Text incomeValueText;
	public Text recruitingValueText;
	public Text discountValueText;
	public Text unitRestoreValueText;
	public Text veteranCostValueText;
	public Text corpsNumberValueText;
	public Text ammoValueText;
	public Text enemyInfoValueText;
	public Image sideFlag;
	public Sprite northFlag;
	public Sprite southFlag;
	public Image rankImg;
	/// <summary>
	/// Combined commander from the three earlier choices. It is built in OnEnable and used by
	/// OnNextClick.
	/// </summary>
	private PlayerController.CommanderData commander;

	private void OnEnable()
	{
		// Clears and focuses the name field. OnNameChanged then hides the apply button and the
		// adviser toggle until a name is typed.
		nameField.text = string.Empty;
		nameField.ActivateInputField();
		OnNameChanged();
		// Uses CommanderData's + operator to combine the West Point, Mexican War and peace-time
		// selections.
		commander = MonoBehaviourSingleton<MainMenuUIController>.instance.pages.chooseWestPointAcademy.CurrentElement.commander + MonoBehaviourSingleton<MainMenuUIController>.instance.pages.chooseMexicanWar.CurrentElement.commander + MonoBehaviourSingleton<MainMenuUIController>.instance.pages.choosePeaceTime.CurrentElement.commander;
		// Stats are display-only here: both decrement and increment are disabled.
		politics.Init(commander.politics, false, false);
		economy.Init(commander.economy, false, false);
		medicine.Init(commander.medicine, false, false);
		training.Init(commander.training, false, false);
		organization.Init(commander.organization, false, false);
		logistics.Init(commander.logistics, false, false);
		reconnaissance.Init(commander.reconnaissance, false, false);
		incomeValueText.text = commander.PoliticsBonus + "%";
		// Recruiting shows the same politics bonus as income.
		recruitingValueText.text = commander.PoliticsBonus + "%";
		discountValueText.text = commander.EconomyBonus + "%";
		unitRestoreValueText.text = commander.MedicineBonus + "%";
		// Veteran cost is shown as a reduction, e.g. a bonus of 10 shows as "-10%".
		veteranCostValueText.text = "-" + commander.TrainingBonus + "%";
		corpsNumberValueText.text = "1";
		ammoValueText.text = commander.LogisticsBonus + " %";
		enemyInfoValueText.text = commander.ReconnaissanceText;
		// With no saved key, the toggle keeps its scene state.
		if (PlayerPrefs.HasKey("advicer"))
		{
			int advicerValue = PlayerPrefs.GetInt("advicer");
			advicerToggle.isOn = (advicerValue > 0);
		}
		switch (RuntimeVars.playerSide)
		{
		case ESide.North:
			sideFlag.sprite = northFlag;
			break;
		case ESide.South:
			sideFlag.sprite = southFlag;
			break;
		default:
			// A side other than North or South throws.
			throw new Exception("Unknown side " + RuntimeVars.playerSide);
		}
	}

	public void OnNameChanged()
	{
		bool flag = string.IsNullOrEmpty(nameField.text);
		applyButton.gameObject.SetActive(!flag);
		advicerToggle.gameObject.SetActive(!flag);
	}

	public void OnBackClick()
	{
		MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.ChooseDifficultyCampaign;
	}

	public void OnNextClick()
	{
		LevelManager.CampaignStartData data = default(LevelManager.CampaignStartData);
		// The template is loaded by the side's enum name, "North" or "South".
		data.campaign = CampaignSettings.LoadTemplate(RuntimeVars.playerSide.ToString());
		data.commander = commander;
		data.commanderName = nameField.text;
		// Stored as 1 or 0 so the toggle is restored next time.
		PlayerPrefs.SetInt("advicer", (!advicerToggle.isOn) ? 0 : 1);
		if (advicerToggle.isOn)
		{
			// Turning the adviser on clears the stored "advices" string.
			PlayerPrefs.SetString("advices", string.Empty);
		}
		LevelManager.StartCampaign(data);
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			OnBackClick();
		}
	}
}

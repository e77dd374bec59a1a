/*
 * Drives the main menu through CurrentPage. The setter logs each non-None page, hands the matching
 * page to the base controller to show, then sets the right panel's visibility for that page. Awake
 * loads the GlobalMap scene additively. Start applies the static startPage, resets it to None,
 * plays the global map camera's particles and fills the revision label. GetPage maps sixteen page
 * values to page objects, three of which share the ChooseAncestry type.
 */
using System;
using GlobalMap;
using UI;
using UI.MainMenu.ChooseDifficulty;
using UI.MainMenu.Load;
using UI.MainMenu.Options;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class MainMenuUIController : UI.Controller<MainMenuUIController>
{
	public enum EPage
	{
		None,
		ChooseSideBasic,
		ChooseDifficultyBasic,
		ChooseSideCampaign,
		ChooseHistoricalBattle,
		ChooseOwnBattle,
		ChooseDifficultyCampaign,
		ChooseCommander,
		CampaignIntro,
		WestPointAcademy,
		MexicanWar,
		PeaceTime,
		TakeALead,
		Load,
		Options,
		Credits,
		ChooseCustomScenario
	}

	[Serializable]
	public struct Pages
	{
		public global::UI.MainMenu.ChooseDifficulty.RootController chooseDifficultyBasic;

		public UIPage_MainMenu_ChooseSide chooseSideBasic;

		public UIPage_MainMenu_ChooseCustomScenario chooseCustomScenario;

		public UIPage_MainMenu_ChooseSideCampaign chooseSideCampaign;

		public UIPage_MainMenu_ChooseHistoricalBattle chooseHistoricalBattle;

		public UIPage_MainMenu_ChooseOwnBattle chooseOwnBattle;

		public UIPage_MainMenu_ChooseDifficultyCampaign chooseDifficultyCampaign;

		public UIPage_MainMenu_ChooseCommander chooseCommander;

		public UIPage_MainMenu_CampaignIntro campaignIntro;

		/// <summary>
		/// The same page type backs WestPointAcademy, MexicanWar and PeaceTime, each with its own
		/// instance.
		/// </summary>
		public UIPage_MainMenu_ChooseAncestry chooseWestPointAcademy;

		public UIPage_MainMenu_ChooseAncestry chooseMexicanWar;

		public UIPage_MainMenu_ChooseAncestry choosePeaceTime;

		public UIPage_MainMenu_TakeALead takeALead;

		public global::UI.MainMenu.Load.RootController load;

		public global::UI.MainMenu.Options.RootController options;

		public UIPage_MainMenu_Credits credits;

		public void Destroy()
		{
		}
	}

	/// <summary>
	/// Start reads this once and then resets it to None.
	/// </summary>
	public static EPage startPage;

	[NonSerialized]
	private EPage currentPage;

	public Pages pages;

	public UIPage_MainMenu_RightPanel rightPanel;

	public UnityEngine.UI.Text revision;

	public EPage CurrentPage
	{
		get
		{
			return currentPage;
		}
		set
		{
			if (currentPage == value)
			{
				return;
			}
			currentPage = value;
			// 0 is None, so clearing the page logs nothing; switching to Load logs
			// "MainMenu_Load".
			if (currentPage != 0)
			{
				GAUtil.LogScreen("MainMenu_" + currentPage);
			}
			CurrentPageInternal = GetCurrentPage();
			switch (currentPage)
			{
			// With no page, both the right panel and its content are visible.
			case EPage.None:
				rightPanel.gameObject.SetActive(true);
				rightPanel.contentGO.SetActive(true);
				break;
			case EPage.ChooseHistoricalBattle:
			case EPage.ChooseOwnBattle:
			// These four pages keep the panel frame but hide its content.
			case EPage.Load:
			case EPage.Options:
				rightPanel.gameObject.SetActive(true);
				rightPanel.contentGO.SetActive(false);
				break;
			default:
				// Every other page hides the whole panel.
				rightPanel.gameObject.SetActive(false);
				break;
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		SceneManager.LoadScene("GlobalMap", LoadSceneMode.Additive);
	}

	protected override void Start()
	{
		base.Start();
		// currentPage starts as None, so a startPage of None returns early and leaves the right
		// panel as the scene set it.
		CurrentPage = startPage;
		startPage = EPage.None;
		MonoBehaviourSingleton<GlobalMap.CameraController>.instance.particles.Play();
		revision.text = "1.0 rev.20111";
	}

	public override UIPage_Base GetCurrentPage()
	{
		return GetPage(currentPage);
	}

	public void OnHelpClick(string page)
	{
		// Passes the link name to the base controller's helpManager.
		helpManager.HandleLink(page);
	}

	private UIPage_Base GetPage(EPage page)
	{
		switch (page)
		{
		case EPage.ChooseDifficultyBasic:
			return pages.chooseDifficultyBasic;
		case EPage.ChooseCustomScenario:
			return pages.chooseCustomScenario;
		case EPage.ChooseSideBasic:
			return pages.chooseSideBasic;
		case EPage.ChooseSideCampaign:
			return pages.chooseSideCampaign;
		case EPage.ChooseHistoricalBattle:
			return pages.chooseHistoricalBattle;
		case EPage.ChooseOwnBattle:
			return pages.chooseOwnBattle;
		case EPage.ChooseDifficultyCampaign:
			return pages.chooseDifficultyCampaign;
		case EPage.ChooseCommander:
			return pages.chooseCommander;
		case EPage.CampaignIntro:
			return pages.campaignIntro;
		case EPage.WestPointAcademy:
			return pages.chooseWestPointAcademy;
		case EPage.MexicanWar:
			return pages.chooseMexicanWar;
		case EPage.PeaceTime:
			return pages.choosePeaceTime;
		case EPage.TakeALead:
			return pages.takeALead;
		case EPage.Load:
			return pages.load;
		case EPage.Options:
			return pages.options;
		case EPage.Credits:
			return pages.credits;
		case EPage.None:
			return null;
		default:
			// Reached only by values outside the enum.
			throw new Exception("Unknown page " + page);
		}
	}

	public override void Destroy()
	{
		pages.Destroy();
		base.Destroy();
	}
}

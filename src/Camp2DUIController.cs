/*
 * Runs the campaign camp UI, switching among seven pages through CurrentPage. The setter first
 * adjusts the shared static content and camp content for the group the page belongs to, then hands
 * the page to the base controller to show. Awake loads the GlobalMap scene additively. Start
 * starts camp sound, applies the static startPage, focuses the global map camera on the current
 * stage's main battle marker, opens reward windows for a pending delayed reward, and runs a
 * one-shot autosave when doAutoSave is set. Both statics are reset after use, so each must be set
 * again before the next load.
 */
using System;
using System.IO;
using GlobalMap;
using UI;
using UI.Camp2D;
using UI.Camp2D.Armory;
using UI.Camp2D.Barracks;
using UI.Camp2D.Career;
using UI.Camp2D.CampaignLoss;
using UI.Camp2D.CampaignWin;
using UI.Camp2D.Map;
using UI.Camp2D.Army;
using UI.Camp2D.StaticContent;
using UI.Camp2D.CampContent;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Camp2DUIController : UI.Controller<Camp2DUIController>
{
	public enum EPage
	{
		None,
		Army,
		Armory,
		Barracks,
		Career,
		Map,
		CampaignWin,
		CampaignLoss
	}

	[Serializable]
	public struct Pages
	{
		public global::UI.Camp2D.Army.RootController army;

		public global::UI.Camp2D.Armory.RootController armory;

		public global::UI.Camp2D.Barracks.RootController barracks;

		public global::UI.Camp2D.Career.RootController career;

		public global::UI.Camp2D.Map.RootController map;

		public global::UI.Camp2D.CampaignWin.RootController campaignWin;

		public global::UI.Camp2D.CampaignLoss.RootController campaignLoss;

		public void Destroy()
		{
			army.Destroy();
			armory.Destroy();
			barracks.Destroy();
			career.Destroy();
			map.Destroy();
			campaignWin.Destroy();
			campaignLoss.Destroy();
		}
	}

	[Serializable]
	public struct Windows
	{
		public global::UI.Camp2D.BattleReward.RootController battleReward;

		public global::UI.Camp2D.NewMedal.RootController newMedal;

		public global::UI.Camp2D.Poster.RootController poster;
	}

	private const EPage defaultPage = EPage.Army;

	/// <summary>
	/// Start reads this once and then resets it to Army.
	/// </summary>
	public static EPage startPage = EPage.Army;

	/// <summary>
	/// A one-shot flag: Start clears it before saving, and a pending reward on the CampaignLoss
	/// page clears it without saving.
	/// </summary>
	public static bool doAutoSave = false;

	public global::UI.Camp2D.StaticContent.RootController staticContent;

	public global::UI.Camp2D.CampContent.RootController campContent;

	public Pages pages;

	public Windows windows;

	public global::UI.Camp2D.Menu.RootController menu;

	public AdviceCampElement[] adviceElements;

	private EPage currentPage;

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
			// None has no case here, so only the page is cleared and the static and camp content
			// stay as they were.
			switch (currentPage)
			{
			case EPage.CampaignWin:
			case EPage.CampaignLoss:
				// CampSound may be absent, so the sound state changes only when an instance
				// exists.
				if ((bool)CampSound.instance)
				{
					CampSound.instance.SetState(CampSound.Campaign_military_01_state.camp_basic);
				}
				// The win and loss pages hide the whole static content object, not just its mode
				// selector.
				staticContent.gameObject.SetActive(false);
				campContent.Hide();
				break;
			case EPage.Map:
				staticContent.modeSelector.State = global::UI.Camp2D.StaticContent.ModeSelector.EState.Map;
				campContent.Hide();
				break;
			case EPage.Army:
			case EPage.Armory:
			case EPage.Barracks:
			case EPage.Career:
				staticContent.modeSelector.State = global::UI.Camp2D.StaticContent.ModeSelector.EState.Battles;
				// Records which of the four battle pages is active, for example Armory.
				staticContent.modeSelector.battlesPages = currentPage;
				campContent.Show();
				break;
			}
			CurrentPageInternal = GetCurrentPage();
		}
	}

	protected override void Awake()
	{
		base.Awake();
		SceneManager.LoadScene("GlobalMap", LoadSceneMode.Additive);
	}

	protected override void Start()
	{
		// Camp sound starts before CurrentPage is applied below, and that call may set a sound
		// state for the win or loss pages.
		if ((bool)CampSound.instance)
		{
			CampSound.instance.StartCamp();
		}
		base.Start();
		CurrentPage = startPage;
		startPage = EPage.Army;
		GlobalMap.BattleMarker marker = MonoBehaviourSingleton<GlobalMap.RootController>.instance.GetMarker(CampaignController.instance.CurrentStage.mainBattle.battleSettings.sceneMarker);
		// GetMarker can return null, in which case the camera is left where it is.
		if (marker != null)
		{
			MonoBehaviourSingleton<GlobalMap.CameraController>.instance.Focus(marker.transform.position);
		}
		Campaign.DelayedReward delayedReward = CampaignController.instance.delayedReward;
		if (!delayedReward.IsEmpty)
		{
			// The medal window opens only when its Init returns true; the battle reward window
			// opens for any non-empty reward.
			if (windows.newMedal.Init())
			{
				windows.newMedal.Open(windowsController);
			}
			windows.battleReward.Open(windowsController);
			// Arriving on the loss page with a reward cancels the pending autosave.
			if (currentPage == EPage.CampaignLoss)
			{
				doAutoSave = false;
			}
		}
		if (doAutoSave)
		{
			// The flag is cleared before saving, so a failed save is not tried again on the next
			// Start.
			doAutoSave = false;
			Save.Game game = new Save.Game(false);
			game.summaryInfo.slotName = "AUTOSAVE CAMP";
			try
			{
				// The file autosaveeb goes into a subfolder named after startMode inside the saved
				// game folder.
				string path = RuntimeVars.savedGameFolder + RuntimeVars.startMode + Path.DirectorySeparatorChar + "autosaveeb";
				game.Save(path);
			}
			catch (Exception ex)
			{
				// A failed save is only logged as a warning, and the camp still starts.
				Debug.LogWarning(ex.Message);
			}
		}
	}

	protected override void Update()
	{
		base.Update();
		// Escape shows the menu only while it is hidden.
		if (Input.GetKeyDown(KeyCode.Escape) && !menu.gameObject.activeSelf)
		{
			menu.Show();
		}
	}

	public override UIPage_Base GetCurrentPage()
	{
		return GetPage(currentPage);
	}

	private UIPage_Base GetPage(EPage page)
	{
		switch (page)
		{
		case EPage.Army:
			return pages.army;
		case EPage.Armory:
			return pages.armory;
		case EPage.Barracks:
			return pages.barracks;
		case EPage.Career:
			return pages.career;
		case EPage.Map:
			return pages.map;
		case EPage.CampaignWin:
			return pages.campaignWin;
		case EPage.CampaignLoss:
			return pages.campaignLoss;
		case EPage.None:
			return null;
		default:
			// Reached only by values outside the enum.
			throw new Exception("Unknown page " + page);
		}
	}

	public override void Destroy()
	{
		// Clearing the page first hides it and fires the page-change event before the pages are
		// destroyed.
		CurrentPage = EPage.None;
		pages.Destroy();
		staticContent.Destroy();
		menu.Destroy();
		base.Destroy();
	}
}

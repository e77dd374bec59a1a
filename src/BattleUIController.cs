/*
 * Runs the battle screen's UI, switching among three pages through CurrentPage. Its setter hands
 * the matching page to the base controller's CurrentPageInternal, which hides the old page and
 * shows the new one. A static startPage chosen before the scene loads is applied once in Start and
 * then reset to None. Awake also spawns a separate BattleUILevel0 prefab that holds HUD parents,
 * and Destroy removes it along with all windows and pages.
 */
using System;
using UI;
using UI.Battle.CutScene;
using UI.Battle.Deploy;
using UI.Battle.General;
using UI.Battle.Menu;
using UI.Battle.Window.BattleEnd;
using UI.Battle.Window.BattleProgress;
using UnityEngine;

public sealed class BattleUIController : UI.Controller<BattleUIController>
{
	/// <summary>
	/// None maps to no page at all, and GetPage returns null for it.
	/// </summary>
	public enum EPage
	{
		None,
		General,
		Deploy,
		CutScene
	}

	[Serializable]
	public struct Windows
	{
		public global::UI.Battle.Menu.RootController menu;

		public WndMissionFinished missionFinished;

		public global::UI.Battle.Window.BattleEnd.RootController battleEnd;

		public global::UI.Battle.Window.BattleProgress.RootController battleProgress;

		public void Destroy()
		{
			menu.Destroy();
			missionFinished.Destroy();
			battleEnd.Destroy();
			battleProgress.Destroy();
		}
	}

	[Serializable]
	public struct Pages
	{
		public global::UI.Battle.General.RootController general;

		public global::UI.Battle.Deploy.RootController deploy;

		public global::UI.Battle.CutScene.RootController cutScene;

		public void Destroy()
		{
			general.Destroy();
			deploy.Destroy();
			cutScene.Destroy();
		}
	}

	public static BattleUIController.EPage startPage;

	public Pages pages;

	public AdviceElement[] adviceElements;

	public Windows windows;

	[NonSerialized]
	public BattleUILevel0 level0;

	private BattleUIController.EPage currentPage;

	/// <summary>
	/// The setter ignores equal values, so setting the same page again neither hides nor reshows
	/// it.
	/// </summary>
	public EPage CurrentPage
	{
		get
		{
			return currentPage;
		}
		set
		{
			if (currentPage != value)
			{
				currentPage = value;
				CurrentPageInternal = GetCurrentPage();
			}
		}
	}

	/// <summary>
	/// True while any window is open, while the page is anything other than General (Deploy,
	/// CutScene or None), or while the bug reporter is active.
	/// </summary>
	public bool IsInputLocked
	{
		get
		{
			return windowsController.CurrentWindow != null || currentPage != BattleUIController.EPage.General || BugReporterUI.instance.isActive;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		level0 = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("GUI/Prefabs/BattleUILevel0"))).GetComponent<BattleUILevel0>();
	}

	protected override void Start()
	{
		base.Start();
		CurrentPage = BattleUIController.startPage;
		// Reset after use, so a later load starts with no page unless startPage is set again.
		BattleUIController.startPage = BattleUIController.EPage.None;
	}

	protected override void Update()
	{
		base.Update();
		// Escape opens the menu only when no window is open, so it never opens over another
		// window.
		if (UnityEngine.Input.GetKeyDown(KeyCode.Escape) && (UnityEngine.Object)windowsController.CurrentWindow == (UnityEngine.Object)null)
		{
			windows.menu.Open(windowsController);
		}
	}

	public override UIPage_Base GetCurrentPage()
	{
		return GetPage(currentPage);
	}

	private UIPage_Base GetPage(BattleUIController.EPage page)
	{
		switch (page)
		{
		case BattleUIController.EPage.General:
			return pages.general;
		case BattleUIController.EPage.Deploy:
			return pages.deploy;
		case BattleUIController.EPage.CutScene:
			return pages.cutScene;
		case BattleUIController.EPage.None:
			return null;
		default:
			// Reached only by values outside the enum, such as a cast integer.
			throw new Exception("Unknown page " + page);
		}
	}

	public override void Destroy()
	{
		// Switching to None first hides the visible page and raises the page-change event with
		// null, before the pages themselves are destroyed.
		CurrentPage = BattleUIController.EPage.None;
		windows.Destroy();
		pages.Destroy();
		UnityEngine.Object.Destroy(level0.gameObject);
		base.Destroy();
	}
}

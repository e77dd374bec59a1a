/*
 * Sets up the in-game stage UI as a single instance, and Awake throws on a second one. It
 * registers itself, every atlas, the stage and a new UI_IngameMain page with the level's object
 * tracker, then adds the page to the stage. Destroy tears down the page and the component and
 * clears the instance.
 */
using UI;
using UnityEngine;

public class IngameUIController : MonoBehaviour
{
	public static IngameUIController instance;

	public UI_IngameMain mainPage;

	private void Awake()
	{
		if ((bool)instance)
		{
			throw new System.Exception("Duplicate init");
		}
		instance = this;
		LevelManager.objectsTracker.AddTrackedObject(this, string.Empty);
		UIAtlas[] atlases = UIAtlasManager.GetAtlases();
		// Atlases are registered from last to first, each labelled "id=" plus its atlasID.
		for (int i = atlases.Length - 1; i >= 0; i--)
		{
			LevelManager.objectsTracker.AddTrackedObject(atlases[i], "id=" + atlases[i].atlasID);
		}
		UIAtlas atlas = UIAtlasManager.GetAtlas(1);
		// Atlas 1 uses point filtering at screen scale 1 and bilinear filtering when the screen is
		// scaled.
		if (UIMain.instance.screenScale != 1f)
		{
			atlas.material.mainTexture.filterMode = FilterMode.Bilinear;
		}
		else
		{
			atlas.material.mainTexture.filterMode = FilterMode.Point;
		}
		UIStage stage = UIMain.instance.stage;
		LevelManager.objectsTracker.AddTrackedObject(stage, string.Empty);
		mainPage = new UI_IngameMain(atlas);
		LevelManager.objectsTracker.AddTrackedObject(mainPage, string.Empty);
		stage.AddChild(mainPage);
	}

	public void Destroy()
	{
		mainPage.Destroy();
		mainPage = null;
		Object.Destroy(this);
		instance = null;
	}
}

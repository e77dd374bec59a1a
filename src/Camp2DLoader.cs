/*
 * Prepares the campaign map scene: it runs direct game initialization, parents shared prefabs
 * under this object, and resolves a pending saved-battle start. Then it removes itself.
 */
using JetBrains.Annotations;
using UnityEngine;

public class Camp2DLoader: MonoBehaviour 
{
	public GameObject playerPreferencesPrefab;
	public GameObject screenShotPrefab;

	private void AddPrefab( GameObject prefab )
	{
		GameObject go = (GameObject)Instantiate( prefab );
		go.transform.parent = transform;
	}

	[UsedImplicitly]
	protected void Awake()
	{
		GameLoader.Init( true );

		AddPrefab( playerPreferencesPrefab );

		AddPrefab( screenShotPrefab );

		// A saved battle resumes with the campaign's stored start mode, and the saved game is
		// cleared so it is not applied twice.
		if( RuntimeVars.startMode == EStartMode.SavedBattle )
		{
			RuntimeVars.startMode = RuntimeVars.savedGame.campaign.startMode;
			if( RuntimeVars.savedGame.developmentUpgrade )
			{
				CampaignController.instance.UpdateStageData();
			}
			RuntimeVars.savedGame = null;
		}
		// Destroys only this component, so the instantiated children stay.
		Destroy( this );
	}
}

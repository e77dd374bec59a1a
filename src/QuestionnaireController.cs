/*
 * Shows a questionnaire notice and, on request, an embedded browser. Every frame it checks for a
 * submitted form; once seen, it stores the result and removes itself. Hide closes every part and
 * marks the campaign questionnaire as passed.
 */
using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;

public class QuestionnaireController : MonoBehaviour
{
	[SerializeField]
	GameObject		notification;
	[SerializeField]
	GameObject		button;
	[SerializeField]
	Browser			browser;


	public bool	pass = false;

	public void	Hide()
	{
		notification.SetActive (false);
		button.SetActive (false);
		browser.gameObject.SetActive( false );

		CampaignController.instance.passQuestionnary = true;
	}

	public void Show()
	{
		notification.SetActive (true);
	}

	public void	StartBrowser()
	{
		browser.gameObject.SetActive( true );
		button.SetActive (true);
	}

	void		Update()
	{
		// Waiting for IsLoaded means a half-loaded redirect whose URL contains "formResponse" is
		// not counted.
		if ( browser.IsLoaded && browser.Url.Contains ( "formResponse" ) )
		{
			PlayerPrefs.SetInt ( "questions", 1 );
			DestroyImmediate ( gameObject );
		}
	}
}

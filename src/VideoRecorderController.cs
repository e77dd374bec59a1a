/*
 * Holding left Ctrl and pressing H toggles the battle UI canvas. While the canvas is hidden, the
 * UIMain stage color is fully transparent, and white is restored when it is shown; this runs only
 * when a battle UI controller exists.
 */
using UI;
using UnityEngine;

public class VideoRecorderController : MonoBehaviour
{
	private void Update()
	{
		if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.H) && MonoBehaviourSingleton<BattleUIController>.instance != null)
		{
			Canvas component = (MonoBehaviourSingleton<BattleUIController>.instance as Component).GetComponent<Canvas>();
			if (component.enabled)
			{
				component.enabled = false;
				if (UIMain.instance != null)
				{
					UIMain.instance.stage.color = new Color(0f, 0f, 0f, 0f);
				}
			}
			else
			{
				component.enabled = true;
				if (UIMain.instance != null)
				{
					UIMain.instance.stage.color = new Color(1f, 1f, 1f, 1f);
				}
			}
		}
	}
}

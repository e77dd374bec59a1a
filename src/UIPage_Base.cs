/*
 * Base page that shows and hides itself by toggling its game object.
 */
using UnityEngine;

public abstract class UIPage_Base : MonoBehaviour
{
	public virtual void Show()
	{
		gameObject.SetActive(true);
	}

	public virtual void Hide()
	{
		gameObject.SetActive(false);
	}
}

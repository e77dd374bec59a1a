/*
 * Keeps its GameObject across scene loads, then removes only this component.
 */
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour
{
	private void Awake()
	{
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		UnityEngine.Object.Destroy(this);
	}
}

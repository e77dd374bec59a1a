/*
 * Prefab component holding the default bindings that UserControlsController reads.
 */
using UnityEngine;


public class DefaultControlsBank : MonoBehaviour
{
	public	UserControlsController.UserControlsData	data;
}

/*
 * Holds a reference to the battle action ButtonsContainer.
 */
using UnityEngine;

namespace UI.Battle.General.Actions
{
	public class RootController : MonoBehaviour
	{
		public ButtonsContainer actionButtons;
	}
}

/*
 * Shows and edits the corps name on the new-corps page. The input is filled from the corps on
 * enable, the rename button focuses it, and each change is written back to the corps.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.Camp2D.Army.CorpsNew
{
	public class Header : MonoBehaviour
	{
		[SerializeField] private UnitNameInput corpsNameInput;

		private RootController controller;

		#region Unity

		private void Awake()
		{
			controller = GetComponentInParent<RootController>();
		}

		private void OnEnable()
		{
			corpsNameInput.Init(controller.Corps.CorpsName);
		}

#endregion

		public void OnRenameClick()
		{
			EventSystem.current.SetSelectedGameObject(corpsNameInput.gameObject);
		}

		public void OnNameChanged()
		{
			controller.Corps.CorpsName = corpsNameInput.Text;
		}
	}
}

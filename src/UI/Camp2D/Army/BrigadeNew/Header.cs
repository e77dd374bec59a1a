/*
 * Header of the new-brigade screen; it shows the brigade's name in an input field and writes edits
 * back to the brigade.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.Camp2D.Army.BrigadeNew
{
	public class Header : MonoBehaviour
	{
		[SerializeField] private UnitNameInput unitNameInput;

		RootController root;

		void Awake()
		{
			root = GetComponentInParent<RootController>();
		}

		void OnEnable()
		{
			UpdateContent();
		}

		internal void UpdateContent()
		{
			unitNameInput.Init(root.brigade.name);
		}

		public void OnRenameClick()
		{
			EventSystem.current.SetSelectedGameObject(unitNameInput.gameObject);
		}

		public void OnNameChanged()
		{
			var text = unitNameInput.Text;

			var brigade = root.brigade;
			brigade.name = text;
			// Marks the name as typed by the player, so choosing an officer no longer renames the
			// brigade.
			brigade.isNameAutomatic = false;

			Camp2DUIController.instance.pages.army.corpsContent.UpdateSelectedElement ();
		}
    }
}

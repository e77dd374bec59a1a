/*
 * Lets the player view and rename the corps shown in the corps info page. The name input is filled
 * from the corps each time the header is enabled. An edit writes the name back to the corps, then
 * refreshes the selected entries in the corps list and the corps content, so both show the new
 * name.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;namespace UI.Camp2D.Army.CorpsInfo
{
	public class Header : MonoBehaviour
	{
		[SerializeField]
		private UnitNameInput corpsNameInput;
		[SerializeField]
		private Button renameButton;
		private void Awake()
		{
			// Renaming is turned off whenever a MultiDayController instance exists.
			if (MultiDayController.instance != null)
			{
				this.renameButton.gameObject.SetActive(false);
			}
		}
		private void OnEnable()
		{
			this.corpsNameInput.Init(MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsInfo.corps.CorpsName);
		}
		public void OnRenameClick()
		{
			// Giving the input field focus is all that renaming needs; OnNameChanged commits the
			// edit.
			EventSystem.current.SetSelectedGameObject(this.corpsNameInput.gameObject);
		}
		public void OnNameChanged()
		{
			string text = this.corpsNameInput.Text;
			MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsInfo.corps.CorpsName = text;
			MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsList.UpdateSelectedElement();
			MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsContent.UpdateSelectedElement();
		}
	}
}

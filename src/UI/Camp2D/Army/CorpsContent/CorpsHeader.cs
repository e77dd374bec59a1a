/*
 * Header row of the corps content list. It shows the corps name and the supply controls. As a
 * selectable element, its selection state is the visibility of the corps info panel.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace UI.Camp2D.Army.CorpsContent
{
	public class CorpsHeader : MonoBehaviour, iSelectable, iSelectableElement
	{
		[SerializeField]
		private Text corpsName;
		[SerializeField]
		private SupplyElement supply;
		public bool Selected
		{
			get
			{
				// No field is kept here. Whether the shared corps info panel is active is the
				// selection state.
				return MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsInfo.gameObject.activeSelf;
			}
			set
			{
				UI.Camp2D.Army.CorpsInfo.RootController corpsInfo = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsInfo;
				if (value)
				{
					// Selecting fills the panel with the corps currently shown in the corps
					// content page before showing it.
					corpsInfo.Init(MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsContent.Corps);
				}
				corpsInfo.gameObject.SetActive(value);
			}
		}
		public void UpdateContent()
		{
			this.corpsName.text = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsContent.Corps.CorpsName;
		}
		private void OnEnable()
		{
			this.UpdateContent();
			// The name and the supply totals are read again each time the header is shown.
			this.supply.Init();
		}
	}
}

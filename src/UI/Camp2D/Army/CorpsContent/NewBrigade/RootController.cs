/*
 * The "new brigade" slot at the end of each division. Locked swaps which child state object is
 * active. Selected toggles the highlight and the shared new brigade panel.
 */
using UI.Camp2D.Army.CorpsContent.NewBrigade;
using UnityEngine;
using UnityEngine.EventSystems;
using UI.Camp2D.Army.CorpsContent;
namespace UI.Camp2D.Army.CorpsContent.NewBrigade
{
	public class RootController : MonoBehaviour, iSelectable, iSelectableElement
	{
		[SerializeField]
		private GameObject normalState;
		[SerializeField]
		private GameObject lockedState;
		[SerializeField]
		private GameObject selectGO;
		private bool locked;
		public bool Selected
		{
			get
			{
				return this.selectGO.activeSelf;
			}
			set
			{
				// There is no early return, so setting the same value again also sets the panel's
				// visibility again.
				this.selectGO.SetActive(value);
				MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.brigadeNew.gameObject.SetActive(value);
			}
		}
		public bool Locked
		{
			get
			{
				return this.locked;
			}
			set
			{
				this.locked = value;
				this.normalState.SetActive(!value);
				this.lockedState.SetActive(value);
			}
		}
		/// <summary>
		/// The slot has nothing to refresh when the corps content root calls UpdateSelectedElement.
		/// </summary>
		public void UpdateContent()
		{
		}
	}
}

/*
 * Gives the mouse hint for a locked "new brigade" slot, explaining why the division cannot take
 * another brigade.
 */
using System.Linq;
using UI.Camp2D.Army.CorpsContent.NewBrigade;
using UnityEngine;
using UnityEngine.EventSystems;
using UI.Camp2D.Army.CorpsContent;
namespace UI.Camp2D.Army.CorpsContent.NewBrigade
{
	public class LockedState : MonoBehaviour, iMouseHint
	{
		public RectTransform HintGO
		{
			get
			{
				MouseHint.TextHint textHint = MonoBehaviourSingleton<Camp2DUIController>.instance.mouseHint.textHint;
				DivisionController division = base.GetComponentInParent<DivisionElement>().Division;
				// The checks follow the lock rule in DivisionElement. A missing officer is
				// reported before capacity. When neither applies, an error is logged and null is
				// returned, so no hint is shown.
				if (division.officer == null)
				{
					textHint.UpdateHint("Assign officer to division", ESide.Any);
				}
				else if (division.units.Count >= PlayerController.instance.ArmyCapacity.brigades)
				{
					textHint.UpdateHint("Increase organization skill", ESide.Any);
				}
				else
				{
					Debug.LogError("This should not happens");
					return null;
				}
				return textHint.rectTransform;
			}
		}
	}
}

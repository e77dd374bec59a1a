/*
 * Shows the fortification's modifier description as a mouse hint for the unit marker this mark
 * belongs to.
 */
namespace UI.Battle.HUD.Unit
{
    using I2.Loc;
    using UnityEngine;

    public class FortifyMark : MonoBehaviour, iMouseHint
    {
        public RectTransform HintGO
        {
            get
            {
                // Needs a BaseHud among the parents whose unit has a fortification.
                var unitModel = GetComponentInParent<BaseHud>().Unit;
                LocalizedString description = unitModel.Fortification.modifiers.descriptionText;
                // Returning null when the description is empty means no hint is shown.
                if (!string.IsNullOrEmpty(description))
                {
                    var textHint = UI.Controller.Current.StandartHints.textHint;
                    textHint.UpdateHint(description, ESide.Any);
                    return textHint.rectTransform;
                }
                return null;
            }
        }
    }
}

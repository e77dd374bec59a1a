/*
 * Supplies a fixed localized text as a mouse hint by filling the shared text-hint widget and
 * returning its rect each time the hint is requested.
 */
using I2.Loc;
using UnityEngine;
using UI;

public class LocalizedTextHint : MonoBehaviour, iMouseHint
{
    [SerializeField]
    private LocalizedString text;

    public RectTransform HintGO
    {
        get
        {
            var textHint = Controller.Current.StandartHints.textHint;
            textHint.UpdateHint(text, ESide.Any);
            return textHint.rectTransform;
        }
    }
}

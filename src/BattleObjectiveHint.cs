/*
 * Fills the shared battle text hint with the localized objective message, with "$KEY" replaced by
 * the mission-info control, and returns that hint's rect.
 */
using UnityEngine;
using I2.Loc;

public class BattleObjectiveHint : MonoBehaviour, iMouseHint {

    public RectTransform HintGO 
    {
    get
        {
            var hint = MonoBehaviourSingleton<BattleUIController>.instance.mouseHint.textHint;
            hint.UpdateHint(ScriptLocalization.Get("Battle/General/BattleObjectiveHint").Replace ("$KEY", UserControlsController.currentConfig.missionInfo.ToString()), ESide.Any);
            return hint.rectTransform;
        }
    }
}

/*
 * Extends the stat progress bar with a whole-number text value and a localized hover hint. Init
 * converts the bar's current value to a value out of maxValue and rewrites the text only when that
 * number changes. When the hint is requested, the $efficiency and $morale tokens are replaced by
 * localized sentences chosen from the brigade shown in the army page and from the player's
 * reputation.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary> Text progress bar ui widget </summary>
public class UnitStatProgressBarText : UnitStatProgressBar, iMouseHint
{
    [SerializeField] private Text textValue;
    [SerializeField] private LocalizedString hintText;
    [SerializeField] private int maxValue = 100;

    /// <summary>
    /// The -1 starting value makes the first Init with any non-negative result write the text.
    /// </summary>
    private int currentTextValue = -1;

    public RectTransform HintGO
    {
        get
        {
            string txt = hintText.ToString();

            if (string.IsNullOrEmpty(txt))
            {
                return null;
            }

            // The replacement depends on the brigade: with no officer the no-officer hint is used,
            // below full officer efficiency the low-rank hint, and otherwise the token is removed.
            if (txt.Contains("$efficiency"))
            {
                var brigade = Camp2DUIController.instance.pages.army.brigadeInfo.brigade;
                if (brigade.Officer == null)
                {
                    txt = txt.Replace("$efficiency", ScriptLocalization.Get("Camp/Army/BrigadeInfo/Stats/EfficiencyHintNoOfficer"));
                }
                else if (brigade.SkillData.officerEfficiency < 1f)
                {
                    txt = txt.Replace("$efficiency", ScriptLocalization.Get("Camp/Army/BrigadeInfo/Stats/EfficiencyHintOfficerLowRank"));
                }
                else
                {
                    txt = txt.Replace("$efficiency", string.Empty);
                }
            }

            if (txt.Contains("$morale"))
            {
                // Reputation is mapped through the morale curve and truncated to int; positive and
                // negative results pick different sentences, and zero removes the token.
                int val = (int)Config.gameSettings.moraleFromReputation.Evaluate(PlayerController.instance.Reputation);
                if (val > 0)
                {
                    // The {[VALUE]} placeholder receives the signed number, so a value of 3 is
                    // written as 3 and a value of -3 as -3.
                    txt = txt.Replace("$morale", ScriptLocalization.Get("Camp/Army/BrigadeInfo/Stats/MoraleHintHighReputation").Replace("{[VALUE]}", val.ToString()));
                }
                else if (val < 0)
                {
                    txt = txt.Replace("$morale", ScriptLocalization.Get("Camp/Army/BrigadeInfo/Stats/MoraleHintLowReputation").Replace("{[VALUE]}", val.ToString()));
                }
                else
                {
                    txt = txt.Replace("$morale", string.Empty);
                }
            }

            MouseHint.TextHint hint = Camp2DUIController.instance.mouseHint.textHint;
            hint.UpdateHint(txt, ESide.Any);

            return hint.rectTransform;
        }
    }

    public override void Init(float startValue, float currentValue)
    {
        base.Init(startValue, currentValue);

        // For example, currentValue 0.456 with maxValue 100 gives 45.
        int val = Mathf.FloorToInt(currentValue * maxValue);

        if (currentTextValue != val)
        {
            currentTextValue = val;
            textValue.text = currentTextValue.ToString();
        }
    }
}

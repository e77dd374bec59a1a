/*
 * Shows one cross-battle effect as an icon with a hover hint. Init checks the effect's condition
 * against the other battle it names and picks the passed or not-passed text. It sets the button's
 * interactable state to match and activates the element. Reading HintGO later pushes that stored
 * text into the shared text hint of Camp2DUIController.
 */
using UnityEngine;
using UnityEngine.UI;
public class CrossBattleRewardElement : MonoBehaviour, iMouseHint
{
    [SerializeField]
    private Button button;
    [SerializeField]
    private Image image;
    private string description;
    public RectTransform HintGO
    {
        get
        {
            MouseHint.TextHint textHint = MonoBehaviourSingleton<Camp2DUIController>.instance.mouseHint.textHint;
            textHint.UpdateHint(this.description, ESide.Any);
            return textHint.rectTransform;
        }
    }
    public void Init(Campaign.CrossBattleEffect effect)
    {
        if (effect.condition.CalcState(CampaignController.instance.GetBattle(effect.otherBattle)))
        {
            this.description = effect.reward.passedDescription;
            this.button.interactable = true;
        }
        else
        {
            this.description = effect.reward.notPassedDescription;
            this.button.interactable = false;
        }
        this.image.sprite = effect.icon;
        base.gameObject.SetActive(true);
    }
}

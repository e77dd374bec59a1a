/*
 * Fills the header of the selected-battle panel from the map page's CurrentMarker: the battle-type
 * icon, the player's side flag, a main-battle badge, the name and the formatted date. It reads
 * CurrentMarker without a null check, so it must be called only while a marker is selected, as the
 * map page does when setting one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
namespace UI.Camp2D.Map.CurrentBattleInfo
{
    public class Header : MonoBehaviour
    {
        [SerializeField]
        private Image battleTypeImg;
        [SerializeField]
        private Sprite mainBattleSprite;
        [SerializeField]
        private Sprite secondaryBattleSprite;
        [SerializeField]
        private Image backFlagImg;
        [SerializeField]
        private Sprite backFlagNorth;
        [SerializeField]
        private Sprite backFlagSouth;
        [SerializeField]
        private Text battleName;
        [SerializeField]
        private GameObject mainBattleGO;
        [SerializeField]
        private Text dateText;
        public void UpdateContent()
        {
            GlobalMap.BattleMarker currentMarker = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.map.CurrentMarker;
            // Only Main and Secondary are handled; any other battle type throws before any part of
            // the header is changed.
            switch (currentMarker.BattleType)
            {
                case Campaign.EBattleType.Main:
                    this.battleTypeImg.sprite = this.mainBattleSprite;
                    break;
                case Campaign.EBattleType.Secondary:
                    this.battleTypeImg.sprite = this.secondaryBattleSprite;
                    break;
                default:
                    throw new Exception("Unknown battle type " + currentMarker.BattleType);
            }
            // Likewise only North and South have a flag. Any other side, such as Any, throws after
            // the type icon has already been set.
            switch (RuntimeVars.playerSide)
            {
                case ESide.North:
                    this.backFlagImg.sprite = this.backFlagNorth;
                    break;
                case ESide.South:
                    this.backFlagImg.sprite = this.backFlagSouth;
                    break;
                default:
                    throw new Exception("Unknown player side " + RuntimeVars.playerSide);
            }
            this.mainBattleGO.SetActive(currentMarker.BattleType == Campaign.EBattleType.Main);
            Campaign.Battle battle = currentMarker.Battle;
            this.battleName.text = battle.battleSettings.BattleName;
            // The date uses day, full month name and four-digit year, upper-cased, with month
            // names from the current culture.
            this.dateText.text = battle.battleSettings.BattleDate.GetDateTime.ToString("dd MMMM yyyy").ToUpper();
        }
    }
}

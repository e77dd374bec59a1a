/*
 * Lets the player spend commander points on seven stats before committing them. Two commander
 * values are held: currentCommander is the applied baseline and changedCommander is the draft that
 * the Inc/Dec handlers edit. Every edit calls UpdateCommander, which redraws each StatElement, the
 * free-point count and the derived bonuses from the draft, and enables Apply only when draft and
 * baseline differ. OnApplyClick reports the per-stat changes, writes the draft to PlayerController
 * and makes it the new baseline.
 */
using System;
using System.Runtime.CompilerServices;
using UI.Battle.Window.BattleEnd.Stats;
using UnityEngine;
using UnityEngine.UI;
namespace UI.Camp2D.Career
{
    public class CommanderStats : MonoBehaviour
    {
        [SerializeField]
        private StatElement politics;
        [SerializeField]
        private StatElement economy;
        [SerializeField]
        private StatElement medicine;
        [SerializeField]
        private StatElement training;
        [SerializeField]
        private StatElement organization;
        [SerializeField]
        private StatElement logistics;
        [SerializeField]
        private StatElement reconnaissance;
        [SerializeField]
        private Text freePointsLeftValueText;
        [SerializeField]
        private GameObject freePointHighLight;
        [SerializeField]
        private Text incomeValueText;
        [SerializeField]
        private Text recruitingValueText;
        [SerializeField]
        private Text discountValueText;
        [SerializeField]
        private Text unitRestoreValueText;
        [SerializeField]
        private Text veteranCostValueText;
        [SerializeField]
        private Text corpsNumberValueText;
        [SerializeField]
        private Text ammoValueText;
        [SerializeField]
        private Text enemyInfoValueText;
        [SerializeField]
        private Text divisionText;
        [SerializeField]
        private Text brigadesText;
        [SerializeField]
        private Button applyButton;
        /// <summary>
        /// Set true on every redraw, including the one in OnEnable, and never set back to false in
        /// this class.
        /// </summary>
        [NonSerialized]
        public bool changed;
        /// <summary>
        /// Applied values; a stat cannot be lowered below its value here, because canDec compares
        /// against it.
        /// </summary>
        [NonSerialized]
        public PlayerController.CommanderData currentCommander;
        /// <summary>
        /// Draft values shown on screen; edited by the Inc/Dec handlers and written to
        /// PlayerController only by OnApplyClick.
        /// </summary>
        [NonSerialized]
        public PlayerController.CommanderData changedCommander;
        private void OnEnable()
        {
            // Reloads both baseline and draft from PlayerController each time the page is enabled,
            // so unapplied edits from an earlier visit are dropped.
            this.currentCommander = (this.changedCommander = PlayerController.instance.Commander);
            this.UpdateCommander();
        }
        private void UpdateCommander()
        {
            // Free points are what PlayerController allows minus what the draft already uses, and
            // flag lets the Inc buttons work only while at least one point is left. E.g. 12
            // allowed and 11 used leaves 1, so one more increment is possible, after which all Inc
            // buttons lock.
            bool flag = PlayerController.instance.CommanderPoints - this.changedCommander.TotalPoints > 0;
            // Each stat's Dec button is allowed only while the draft is above the baseline, so
            // applied points can't be taken back on this page.
            this.politics.Init(this.changedCommander.politics, this.changedCommander.politics > this.currentCommander.politics, flag);
            this.economy.Init(this.changedCommander.economy, this.changedCommander.economy > this.currentCommander.economy, flag);
            this.medicine.Init(this.changedCommander.medicine, this.changedCommander.medicine > this.currentCommander.medicine, flag);
            this.training.Init(this.changedCommander.training, this.changedCommander.training > this.currentCommander.training, flag);
            this.organization.Init(this.changedCommander.organization, this.changedCommander.organization > this.currentCommander.organization, flag);
            this.logistics.Init(this.changedCommander.logistics, this.changedCommander.logistics > this.currentCommander.logistics, flag);
            this.reconnaissance.Init(this.changedCommander.reconnaissance, this.changedCommander.reconnaissance > this.currentCommander.reconnaissance, flag);
            this.freePointsLeftValueText.text = (PlayerController.instance.CommanderPoints - this.changedCommander.TotalPoints).ToString();
            this.freePointHighLight.SetActive(flag);
            this.incomeValueText.text = this.changedCommander.PoliticsBonus.ToString() + "%";
            this.recruitingValueText.text = this.changedCommander.PoliticsBonus.ToString() + "%";
            this.discountValueText.text = this.changedCommander.EconomyBonus.ToString() + "%";
            this.unitRestoreValueText.text = this.changedCommander.MedicineBonus.ToString() + "%";
            // The training bonus is shown as a cost reduction, hence the leading minus.
            this.veteranCostValueText.text = "-" + this.changedCommander.TrainingBonus.ToString() + "%";
            // Army capacity combines the draft's organization bonus, the campaign-wide capacity
            // bonus and the base capacity from the camp settings through ArmyCapacity's +
            // operator.
            ArmyCapacity armyCapacity = this.changedCommander.OrganizationBonus + CampaignController.instance.CapacityBonus + CampaignController.instance.CampSettings.armyCapacity;
            this.corpsNumberValueText.text = armyCapacity.corps.ToString();
            this.divisionText.text = armyCapacity.divisions.ToString();
            // Brigades are shown with the infantry HP cap in brackets, e.g. 4 brigades and 1200
            // give "4 (1200)".
            this.brigadesText.text = string.Concat(new object[]
            {
                armyCapacity.brigades,
                " (",
                armyCapacity.infantryMaxHp,
                ")"
            });
            this.ammoValueText.text = this.changedCommander.LogisticsBonus + " %";
            this.enemyInfoValueText.text = this.changedCommander.ReconnaissanceText;
            // Apply is enabled only while the draft differs from the baseline by Equals.
            this.applyButton.interactable = !this.currentCommander.Equals(this.changedCommander);
            this.changed = true;
        }
        /// <summary>
        /// Each Inc/Dec handler changes one draft stat by one and redraws. None checks limits
        /// itself, so the 0..10 range, the free-point limit and the baseline floor all come from
        /// the button states that StatElement.Init sets.
        /// </summary>
        public void IncPolitics()
        {
            this.changedCommander.politics++;
            this.UpdateCommander();
        }
        public void DecPolitics()
        {
            this.changedCommander.politics--;
            this.UpdateCommander();
        }
        public void IncEconomy()
        {
            this.changedCommander.economy++;
            this.UpdateCommander();
        }
        public void DecEconomy()
        {
            this.changedCommander.economy--;
            this.UpdateCommander();
        }
        public void IncMedicine()
        {
            this.changedCommander.medicine++;
            this.UpdateCommander();
        }
        public void DecMedicine()
        {
            this.changedCommander.medicine--;
            this.UpdateCommander();
        }
        public void IncTraining()
        {
            this.changedCommander.training++;
            this.UpdateCommander();
        }
        public void DecTraining()
        {
            this.changedCommander.training--;
            this.UpdateCommander();
        }
        public void IncOrganization()
        {
            this.changedCommander.organization++;
            this.UpdateCommander();
        }
        public void DecOrganization()
        {
            this.changedCommander.organization--;
            this.UpdateCommander();
        }
        public void IncLogistics()
        {
            this.changedCommander.logistics++;
            this.UpdateCommander();
        }
        public void DecLogistics()
        {
            this.changedCommander.logistics--;
            this.UpdateCommander();
        }
        public void IncReconnaissance()
        {
            this.changedCommander.reconnaissance++;
            this.UpdateCommander();
        }
        public void DecReconnaissance()
        {
            this.changedCommander.reconnaissance--;
            this.UpdateCommander();
        }
        /// <summary>
        /// Reports the change of each stat, zeros included, through GAUtil.SendCareer before
        /// committing, so the deltas are measured against the old baseline.
        /// </summary>
        public void OnApplyClick()
        {
            GAUtil.SendCareer("Politics", this.changedCommander.politics - this.currentCommander.politics);
            GAUtil.SendCareer("Economy", this.changedCommander.economy - this.currentCommander.economy);
            GAUtil.SendCareer("Medicine", this.changedCommander.medicine - this.currentCommander.medicine);
            GAUtil.SendCareer("Training", this.changedCommander.training - this.currentCommander.training);
            GAUtil.SendCareer("Organization", this.changedCommander.organization - this.currentCommander.organization);
            GAUtil.SendCareer("Logistics", this.changedCommander.logistics - this.currentCommander.logistics);
            GAUtil.SendCareer("Reconnaissance", this.changedCommander.reconnaissance - this.currentCommander.reconnaissance);
            // The draft becomes both the player's commander and the new baseline. The redraw then
            // disables Apply and locks the Dec buttons at the new values.
            PlayerController.CommanderData commanderData = this.changedCommander;
            PlayerController.instance.Commander = commanderData;
            this.currentCommander = commanderData;
            this.UpdateCommander();
        }
    }
}

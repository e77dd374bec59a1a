using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 649

namespace UI.Battle.Deploy.MapPanel
{
    /// <summary>
    /// The deployment map and one slot for each corps index that the spawn areas of the coming
    /// missions use, up to the one that ends the day. A slot holds the player corps sent there.
    /// </summary>
    public class RootController : MonoBehaviour
    {
        [SerializeField] RectTransform mapParent;
        [SerializeField] RectTransform slotElementPrefab;

        List<SlotElement> slots = new List<SlotElement>();

        void Start()
        {
            MissionManager mMan = BattleLogic.instance.missionManager;
            // A mission's own map replaces the battle's.
            GameObject map = mMan.CurrentMission.deploymentMap != null ? mMan.CurrentMission.deploymentMap : mMan.deploymentMap;
            if (map != null)
                Instantiate(map, mapParent, false);

            List<int> indices = CorpsIndices();
            for (int i = 0; i < indices.Count; i++)
            {
                SlotElement slot = UIUtil.AddElement(slots, slotElementPrefab);
                slot.Init(indices[i]);
                slot.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Corps go only to campaign and own battles, as MissionManager deploys them.
        /// </summary>
        static List<int> CorpsIndices()
        {
            List<int> indices = new List<int>();
            if (RuntimeVars.startMode != EStartMode.CampaignBattle && RuntimeVars.startMode != EStartMode.OwnBattle)
                return indices;

            MissionManager mMan = BattleLogic.instance.missionManager;
            for (int i = mMan.CurrentMissionIndex; i < mMan.missions.Length; i++)
            {
                MissionDefinition md = mMan.missions[i];
                SpawnArea[] areas = md.GetComponentsInChildren<SpawnArea>();
                for (int j = 0; j < areas.Length; j++)
                    if (!indices.Contains(areas[j].corpsIndex))
                        indices.Add(areas[j].corpsIndex);
                if (md.finishDay) break;
            }
            indices.Sort();
            return indices;
        }

        /// <summary>
        /// True when every slot holds a corps, or when no player corps is left to fill one.
        /// </summary>
        public bool HasRequiredCorps
        {
            get
            {
                CorpsController[] placed = BattleLogic.instance.missionManager.playerCorps;
                List<CorpsController> army = ArmyOrderController.instance.PlayerCorps;
                bool freeCorps = false;
                for (int i = army.Count - 1; i >= 0; i--)
                    if (System.Array.IndexOf(placed, army[i]) < 0)
                        freeCorps = true;
                if (!freeCorps) return true;

                List<int> indices = CorpsIndices();
                for (int i = indices.Count - 1; i >= 0; i--)
                    if (placed[indices[i]] == null)
                        return false;
                return true;
            }
        }

        /// <summary>
        /// Puts the corps into the slot, taking it out of any other; null empties the slot.
        /// </summary>
        public void SetCorps(int corpsIndex, CorpsController corps)
        {
            CorpsController[] placed = BattleLogic.instance.missionManager.playerCorps;
            if (corps != null)
                for (int i = placed.Length - 1; i >= 0; i--)
                    if (placed[i] == corps)
                        placed[i] = null;
            placed[corpsIndex] = corps;
            BattleUIController.instance.pages.deploy.UpdateContent();
        }

        public void UpdateContent()
        {
            for (int i = slots.Count - 1; i >= 0; i--)
                slots[i].UpdateContent();
        }
    }
}

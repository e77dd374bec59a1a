/*
 * Grants one brigade from a template and files it into a division of the player's first corps,
 * within army capacity where possible. The count argument is not used, so each Transfer adds
 * exactly one brigade.
 */
using System.Collections.Generic;

using UnityEngine;

namespace RewardItem {
    [CreateAssetMenu(fileName = "Brigade", menuName = "Reward/Item/Brigade")]
    public class Brigade : Base {
        public BrigadeTemplate brigadeTemplate;

        public override void Transfer(int count) {
            List<CorpsController> corps = ArmyOrderController.instance.PlayerCorps;
            // Indexes the first player corps, so the list must not be empty.
            CorpsController playerCorps = corps[0];
            AddTo(playerCorps);
            // Runs only when the camp UI shows the army page for this same corps. It assigns that
            // corps back to the page's content.
            if (MonoBehaviourSingleton<Camp2DUIController>.instance.CurrentPage == Camp2DUIController.EPage.Army
                && MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsContent.Corps == playerCorps) {
                    MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsContent.Corps = playerCorps;
            }
        }

        void AddTo(CorpsController corps) {
            // The brigade is registered with the player first. Divisions then hold only its id.
            BrigadeModelInitData data = brigadeTemplate.BrigadeInitData;

            PlayerController.instance.AddBrigade(data);

            int divisionCount = corps.divisions.Count;
            // A corps with no divisions gets a new one holding the brigade.
            if (divisionCount <= 0) {
                DivisionController division = new DivisionController();
                corps.divisions.Add(division);
                division.units.Add(data.id);
            }
            else {
                ArmyCapacity capacity = PlayerController.instance.ArmyCapacity;
                int i;

                // First preference: the lowest-indexed division with fewer brigades than
                // capacity.brigades.
                for (i = 0; i < divisionCount; i++) {
                    DivisionController division = corps.divisions[i];
                    if (division.units.Count < capacity.brigades) {
                        division.units.Add(data.id);
                        return;
                    }
                }

                // If every division is full and the division cap is not reached, a new division is
                // opened.
                if (divisionCount < capacity.divisions) {
                    DivisionController division = new DivisionController();
                    corps.divisions.Add(division);
                    division.units.Add(data.id);
                    return;
                }

                else {
                    // Otherwise the brigade goes over capacity into the smallest division, with
                    // ties going to the lowest index. Example: 3 brigades per division, 2
                    // divisions holding 3 each, and a cap of 2 divisions send a 4th brigade to
                    // division 0.
                    int divIndex = 0;
                    for (i = 1; i < divisionCount; i++) {
                        if (corps.divisions[i].units.Count < corps.divisions[divIndex].units.Count)
                            divIndex = i;
                    }
                    corps.divisions[divIndex].units.Add(data.id);
                }
            }
        }

        public override ERewardType Type { get { return ERewardType.Brigade; } }
    }
}

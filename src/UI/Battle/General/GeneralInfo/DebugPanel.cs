/*
 * Debug buttons that act on the first selected unit. Awake destroys the panel's GameObject as soon
 * as the panel wakes.
 */
using GOAP;
using JetBrains.Annotations;
using UnityEngine;

namespace UI.Battle.General.GeneralInfo
{
    [UsedImplicitly]
    public class DebugPanel : MonoBehaviour
    {
        private void Awake()
        {
            Destroy(gameObject);
        }

        [UsedImplicitly]
        public void Shutter()
        {
            GameInputController.instance.selectedUnits[0].Shutter();
        }

        public void Surrender()
        {
        }

        public void KillOfficer()
        {
        }

        public void TakeDamage()
        {
            var unit = GameInputController.instance.selectedUnits[0];
            var d = unit.currentFrameData.damage;
            // Damage is set to 10% of max HP with a floor of 10: MaxHP 500 gives 50, and MaxHP 60
            // gives 10. The previous frame damage is restored after ApplyDamage.
            unit.currentFrameData.damage = Mathf.Max(unit.MaxHP*0.1f, 10);
            unit.ApplyDamage();
            unit.currentFrameData.damage = d;
        }
    }
}

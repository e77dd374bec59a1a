/*
 * Removes its own game object on wake; Surrender makes the first selected unit surrender.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace UI.Battle.General.SupplyInfo {
  [UsedImplicitly]
  public class DebugPanel : MonoBehaviour {
    void Awake() {
      Destroy(gameObject);
    }

    public void Surrender() {
      MonoBehaviourSingleton<GameInputController>.instance.selectedUnits[0].Surrender();
    }
  }
}

/*
 * On Start, finds the battle-progress controller in this object or its children and has it fill in
 * its content; Start throws if none is found.
 */
using UnityEngine;
using UnityEngine.UI;
using UI.Shared.BattleProgress;

namespace UI.Battle.Window.BattleEnd.Goals
{
    public class RootController : MonoBehaviour
    {
        private void Start( )
        {
            global::UI.Shared.BattleProgress.RootController progressesController = GetComponentInChildren<global::UI.Shared.BattleProgress.RootController>();
            progressesController.UpdateContent();
        }
    }
}

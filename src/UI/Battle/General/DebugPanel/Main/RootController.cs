/*
 * Main debug page: it shows the name of the default commander's AI settings, sets game speed, and
 * opens the finish page.
 */
using GOAP.AI;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.General.DebugPanel.Main {
	public class RootController : MonoBehaviour {
		[SerializeField]
		private Text aiName;

		private AISettings printedAI;

		private Commander commander;

		private void Awake() {
			commander = CommanderManager.instance.DefaultAI;
		}

		private void OnEnable() {
			// Refreshes the label as soon as the page is shown.
			Update();
		}

		private void Update() {
			AISettings settings = commander.Settings;
			// The name is rewritten only when the settings object changes.
			if (printedAI != settings) {
				printedAI = settings;
				aiName.text = printedAI.name;
			}
		}

		public void SetSpeed(float speed) {
			BattleLogic.instance.GameSpeed = speed;
		}

		public void OnFinishClick() {
			GetComponentInParent<UI.Battle.General.DebugPanel.RootController>().CurrentPage = UI.Battle.General.DebugPanel.RootController.EPage.Finish;
		}
	}
}

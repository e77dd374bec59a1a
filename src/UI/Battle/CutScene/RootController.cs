using UnityEngine;

namespace UI.Battle.CutScene
{
    /// <summary>
    /// Shows the current mission's cut scene before the mission starts. Finish removes the
    /// content, so it plays only once, and hands the mission on to deployment or battle.
    /// </summary>
    public class RootController : UIPage_Base
    {
        CutSceneContent content;

        public override void Show()
        {
            content = BattleLogic.instance.missionManager.CurrentMission.GetComponentInChildren<CutSceneContent>(true);
            base.Show();
            // A mission without a cut scene goes straight on.
            if (content == null)
            {
                Finish();
                return;
            }
            content.gameObject.SetActive(true);
        }

        /// <summary>
        /// The skip button's handler; a second call after the page has changed does nothing.
        /// </summary>
        public void Finish()
        {
            if (BattleUIController.instance.CurrentPage != BattleUIController.EPage.CutScene)
                return;
            if (content != null)
            {
                Destroy(content.gameObject);
                content = null;
            }
            BattleLogic.instance.missionManager.CurrentMission.CutSceneFinished();
        }

        public void Destroy()
        {
        }
    }
}

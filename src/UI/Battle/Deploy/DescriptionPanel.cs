using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 649

namespace UI.Battle.Deploy
{
    /// <summary>
    /// Name and briefing of the mission about to be deployed.
    /// </summary>
    public class DescriptionPanel : MonoBehaviour
    {
        [SerializeField] Text nameText;
        [SerializeField] Text descriptionText;

        void Start()
        {
            MissionDefinition mission = BattleLogic.instance.missionManager.CurrentMission;
            nameText.text = mission.DeploymentName;
            descriptionText.text = mission.DeploymentDescription;
        }
    }
}

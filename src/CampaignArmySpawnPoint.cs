/*
 * Inspector data for a campaign army spawn point, with its localized message exposed as a string
 * and a static helper that destroys the GameObject of each such point found under the current
 * mission.
 */
using I2.Loc;
using UnityEngine;

public class CampaignArmySpawnPoint : MonoBehaviour
{
    public bool useSpamPoints;

    public float fireTime;

    public Transform target;
    
    [SerializeField]
    private LocalizedString message;

    [Range(0, 1)]
    public float count = 1;

    public Vector2 range = new Vector2(0, 99);
    
    public string Message
    {
        get
        {
            return message;
        }
    }

    public static void DestroySourceGameObjects()
    {
        var points = BattleLogic.instance.missionManager.CurrentMission.GetComponentsInChildren<CampaignArmySpawnPoint>();
        for (int i = points.Length - 1; i >= 0; i--)
        {
            Destroy(points[i].gameObject);
        }
    }
}

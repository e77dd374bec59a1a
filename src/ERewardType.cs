/// <summary>
/// Kinds of reward, from resources to officers, weapons, medals and notifications.
/// </summary>
public enum ERewardType
{
    Gold,
    Recruits,
    Reputation,
    CommanderPoints,
    Brigade,
    Officer,
    Weapon,
    Medal,
    Notification,
}

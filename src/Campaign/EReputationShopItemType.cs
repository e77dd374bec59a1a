/*
 * Four reputation shop item kinds numbered 0 to 3, with Gold as the default.
 */
namespace Campaign
{
    public enum EReputationShopItemType {
        Gold = 0,
        Recruits = 1,
        Weapon = 2,
        Officer = 3,
    }
}

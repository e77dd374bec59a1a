/*
 * Battle types; None is -1, so Main and Secondary start at 0 and MaxSize 2 counts those two.
 */
namespace Campaign
{
    public enum EBattleType
    {
        None = -1,
        Main = 0,
        Secondary = 1,
        MaxSize = 2,
    }
}

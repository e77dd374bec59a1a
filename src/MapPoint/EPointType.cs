/*
 * Map point kinds: scene, battle or mission, with Scene as the default.
 */
namespace MapPoint
{
    public enum EPointType
    {
        Scene = 0,
        Battle = 1,
        Mission = 2,
    }
}

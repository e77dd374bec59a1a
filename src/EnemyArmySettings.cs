/*
 * A data-only asset, created from the asset menu, holding curves and starting values for enemy
 * army size, experience and technology, plus an array of reinforcement entries; nothing in this
 * file evaluates the curves.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

[CreateAssetMenu(fileName = "EnemyArmySettings", menuName = "Asset/Settings/EnemyArmySettings")]
public class EnemyArmySettings : ScriptableObject
{
    public AnimationCurve sizeTimeline;
    public AnimationCurve minimumSizeTimeLine;
    public int initialSize;
    public AnimationCurve expTimeline;
    public AnimationCurve expReinfTimeline;
    public float initialExp;
    public AnimationCurve techTimeline;
    public AnimationCurve techReinfTimeLine;
    public AnimationCurve veteranExpTimeline;
    public AnimationCurve veteranTechTimeline;
    public float initialTech;

    /// <summary>
    /// One reinforcement option as edited in the inspector, pairing a probability and a
    /// reinforcement type with its own average curve.
    /// </summary>
    [Serializable]
    public class Reinforcement
    {
        public float probability;
        public EnemyArmyController.eReinforcementType type;
        public AnimationCurve averageTimeLine;
    }

    public Reinforcement[] reinforcementCollection;
}

/*
 * Holds one Modifiers entry per terrain. New entries start with damage and meleeDamagePenalty at 1
 * and with speed, cover and stealth at 0.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "TerrainModifiers", menuName = "Asset/Settings/Terrain Modifiers")]
public class TerrainModifiers : ScriptableObject
{
    [Serializable]
    public class Modifiers
    {
        public float speed;
        public float cover;
        public float stealth;
        public float damage = 1.0f;
        public float meleeDamagePenalty = 1.0f;
    }

    public Modifiers[] terrains;
}

/*
 * Converts dates into a linear timeline value, where zeroTime maps to 0 and oneTime maps to 1,
 * measured in ticks. Dates outside that span give values below 0 or above 1. Apply evaluates each
 * weapon's shopCount curve at the current stage's timeline value and pushes the rounded count to
 * the player's shop.
 */
using UnityEngine;
using System;

[CreateAssetMenu(fileName = "Shop", menuName = "Asset/Settings/Shop")]
public class ShopSettings : ScriptableObject
{
    [Serializable]
    public struct Weapon
    {
        [Serializable]
        public struct WeaponRec
        {
            public WeaponTemplate template;
            public int stockCount;
            public AnimationCurve shopCount;
        }
        public WeaponRec[] weapons;
    }
    public InputDateTime zeroTime = new InputDateTime(){year = 1861, month = 1, day = 1};
    public InputDateTime oneTime = new InputDateTime(){year = 1866, month = 1, day = 1};
    public Weapon weaponSettings;

    /// <summary>
    /// Unity's RoundToInt sends exact halves to the even integer, so a curve value of 2.5 yields 2.
    /// </summary>
    public void Apply()
    {
        var weapons = weaponSettings.weapons;
        int max = weapons.Length;
        float timeLine = TimeLineValue;
        for (int i = 0; i < max; i++)
        {
            var weapon = weapons[i];
            PlayerController.instance.SetShopCount(weapon.template, Mathf.RoundToInt(weapon.shopCount.Evaluate(timeLine)));
        }
    }

    /// <summary>
    /// Example: a stage date halfway between zeroTime and oneTime gives 0.5.
    /// </summary>
    public float TimeLineValue
    {
        get
        {
            long weaponShopTime = CampaignController.instance.CurrentStage.date.GetDateTime.Ticks;
            long zeroTimeTicks = zeroTime.GetDateTime.Ticks;
            long oneTimeTicks = oneTime.GetDateTime.Ticks;
            return (float)(weaponShopTime - zeroTimeTicks) / (oneTimeTicks - zeroTimeTicks);
        }
    }
    /// <summary>
    /// Same formula as TimeLineValue, applied to any given date instead of the current stage.
    /// </summary>
    public float Convert(DateTime date)
    {
        long weaponShopTime = date.Ticks;
        long zeroTimeTicks = zeroTime.GetDateTime.Ticks;
        long oneTimeTicks = oneTime.GetDateTime.Ticks;
        return (float)(weaponShopTime - zeroTimeTicks) / (oneTimeTicks - zeroTimeTicks);
    }
}

/*
 * Describes the camp's starting state as an asset: reputation, gold, recruits, the starting corps,
 * shop settings, officer offers, army capacity and trade factors. Templates are loaded by name
 * from the Resources "Camp" folder. The create methods turn the stored data into live player
 * objects.
 */
using System;

using UnityEngine;

[CreateAssetMenu(fileName = "Camp", menuName = "Asset/Settings/Camp")]
public class CampSettings : ScriptableObject {
    public int reputation;
    public int gold;
    public int recruits;
    public PredefinedCorps[] startCorps;
    public ShopSettings shopSettings;
    public AnimationCurve offersTimeline;
    public float[] academyOfficers;
    public OfficerTemplate[] reserveOfficers;
    /// <summary>
    /// Defaults to 1 corps, 1 division and 3 brigades per division.
    /// </summary>
    public ArmyCapacity armyCapacity = new ArmyCapacity() {
        corps = 1,
        divisions = 1,
        brigades = 3
    };
    public float sellCostMultiplier = 0.5f;
    /// <summary>
    /// The linear curve is 1 at both ends, so it gives a rate of 1 for every capture count from 0
    /// to 10000.
    /// </summary>
    public AnimationCurve capturesIntoRecruits = AnimationCurve.Linear(0f, 1f, 10000f, 1f);
    public int horseCost = 25;

    public void AddAcademyOfficers() {
        // The number of officers offered comes from the timeline curve at the shop's timeline
        // value, rounded to the nearest integer. For example, 2.6 becomes 3.
        PlayerController.instance.CreateAcademyOfficers(academyOfficers, Mathf.RoundToInt(offersTimeline.Evaluate(shopSettings.TimeLineValue)));
    }

    public static CampSettings LoadTemplate(string templateName) {
        CampSettings template = Resources.Load<CampSettings>("Camp/" + templateName);
        // Resources.Load returns null when no asset matches, which is turned into an exception
        // here.
        if(template == null) {
            throw new Exception("Template " + templateName + " not found");
        }
        return template;
    }

    public void CreateStartCorps() {
        for (int i = 0, iMax = startCorps.Length; i < iMax; i++) {
            // The new controller is not stored here.
            new CorpsController(startCorps[i]);
        }
    }
}

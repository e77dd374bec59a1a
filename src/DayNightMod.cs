/*
 * Drives a day-night cycle from the battle clock. On a timer it turns battle time into a 0..1 day
 * fraction and evaluates inspector curves and a gradient to get sun pitch, light intensity and
 * color, and the spotting multiplier. From these it derives one ambient color, which goes into the
 * RuntimeVars unit, tree and building colors and into per-patch terrain material copies made in
 * Awake.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Rendering;

public class DayNightMod : MonoBehaviour
{
    public AnimationCurve intensityCurve;
    public AnimationCurve sunPositionCurve;
    public AnimationCurve spottingCurve;

    public Light lightObject;
    [Range(0, 1)]
    public float treeBrightness = 1f;
    [Range(0, 1)]
    public float buildingBrightness = 1f;
    [Range(0, 1)]
    public float unitBrightness = 1f;

    public Gradient nightDayFogColor;

    Vector3 initialEulerAngles;
    float initialIntensity;

    /// <summary>
    /// These are per-patch copies made in Awake, and ChangeLight writes only into them, so the
    /// original shared material assets are never recolored.
    /// </summary>
    Material[] materials;
    
    [UsedImplicitly]
    void Awake()
    {
        var meshs = GameObject.FindObjectsOfType<TerrainPatch>();
        var length = meshs.Length;
        materials = new Material[length];
        for (int a = 0; a < length; a++)
        {
            var mr = meshs[a].GetComponent<MeshRenderer>();
            var copiedMaterial = new Material(mr.sharedMaterial);
            copiedMaterial.CopyPropertiesFromMaterial(mr.sharedMaterial);
            mr.sharedMaterial = copiedMaterial;
            materials[a] = copiedMaterial;
        }
        if(lightObject == null) lightObject = GameObject.FindObjectOfType<Light>();
        initialIntensity = lightObject.intensity;
        initialEulerAngles = lightObject.transform.eulerAngles;
        var interval = 60f / Config.gameSettings.other.gameTimeRatio;
        // UpdateLight is invoked by name, so renaming it silently stops the cycle. The first timed
        // call comes one interval late, which is why UpdateLight is also called directly below.
        // With gameTimeRatio 30 the interval is 2 seconds.
        InvokeRepeating("UpdateLight", interval, interval);
        UpdateLight();
    }

    [UsedImplicitly]
    void UpdateLight()
    {
        var t = BattleLogic.instance.BattleTime;
        // This is minutes since midnight over 1440, and seconds are ignored: 18:30 gives 1110/1440
        // ≈ 0.771.
        ChangeLight((t.Hour * 60f + t.Minute) / 1440f);
    }

    void ChangeLight(float timeline)
    {
        // Only the pitch follows the curve; yaw and roll keep the values read in Awake.
        initialEulerAngles.x = sunPositionCurve.Evaluate(timeline);
        lightObject.transform.eulerAngles = initialEulerAngles;
        var intensity = Mathf.Clamp(initialIntensity * intensityCurve.Evaluate(timeline), 0, 3);
        lightObject.intensity = intensity;
        BattleLogic.instance.spottingRangeMultiplier = Mathf.Clamp(spottingCurve.Evaluate(timeline), 0, 1);

        var fogColor = nightDayFogColor.Evaluate(timeline);
        lightObject.color = fogColor;

        // This is the sine of the sun's elevation: pitch 30 gives 0.5 and straight down gives 1.
        // At or below the horizon the ambient term becomes 0.
        float mul = Mathf.Max(0, Vector3.Dot(Vector3.up, (-(lightObject.transform.forward.normalized))));

        var ambientColor = fogColor * mul * intensity;
        if (RenderSettings.ambientMode == AmbientMode.Flat)
        {
            ambientColor += RenderSettings.ambientLight;
        }
        // Multiplying a color also scales its alpha, so alpha is reset here and after each
        // brightness scale below.
        ambientColor.a = 1f;

        RuntimeVars.unitLightColor = ambientColor * unitBrightness;
        RuntimeVars.unitLightColor.a = 1f;

        RuntimeVars.treeLightColor = ambientColor * treeBrightness;
        RuntimeVars.treeLightColor.a = 1f;

        RuntimeVars.buildingLightColor = ambientColor * buildingBrightness;
        RuntimeVars.buildingLightColor.a = 1f;

        for(int a = materials.Length - 1; a >= 0; a--)
        {
            materials[a].SetColor("_Diffuse",ambientColor);
        }
    }

    public static void DestroySourceGameObjects()
    {
        var mods = GameObject.FindObjectsOfType<DayNightMod>();
        for (int a = mods.Length - 1; a >= 0; a--)
        {
            Destroy(mods[a]);
        }
    }
}

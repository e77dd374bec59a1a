/*
 * Plain data component holding terrain dimensions, bounds, scale and asset name prefixes, with no
 * behaviour of its own.
 */
using UnityEngine;

public class TerrainSettings : MonoBehaviour
{
    public const float AltitudeScale = 0.4862745f;
    /// <summary>
    /// Cells per side of a patch's terrain map, as TreesManager indexes it.
    /// </summary>
    public const int HelperPatchSize = 128;

    public int width;
    public int height;

    public int minX, minY, maxX, maxY;

    public float scale;

    public string terrainName;
    public string minimapPrefix;
    public string geometryPrefix;
    public string attrPrefix;
    public string rgbPrefix;
    public string prefabName;
}

/*
 * Base class for assets that carry a hidden assetPath string, which the binary save code writes
 * and later passes to Resources.Load.
 */
using UnityEngine;

public abstract class PathAsset : ScriptableObject {
    [HideInInspector]
    public string assetPath;
}

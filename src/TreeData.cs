/*
 * Serializable record of one tree: where it stands, its normal, scale, tint, and main and blend
 * textures, all set once by the constructor.
 */
using System;
using UnityEngine;

[Serializable]
public class TreeData
{
    public Vector3 pos;
    public Vector3 norm;
    public float scale;
    public float tint;
    public Texture2D texture;
    public Texture2D blendTexture;

    public TreeData(Texture2D texture, Texture2D blendTexture, Vector3 pos, Vector3 norm, float scale, float tint)
    {
        this.texture = texture;
        this.blendTexture = blendTexture;
        this.scale = scale;
        this.tint = tint;
        this.pos = pos;
        this.norm = norm;
    }
}

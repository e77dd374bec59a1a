/*
 * Base spawn area with a corps index from 0 to 10; its Bounds is always centered on the origin,
 * ignoring the transform.
 */
using UnityEngine;

public abstract class SpawnArea : MonoBehaviour
{
    [Range(0, 10)]
    public int corpsIndex;

    public Bounds Bounds
    {
        get
        {
            return new Bounds(Vector3.zero, new Vector3(1, 2000, 1));
        }
    }
}

/*
 * An empty PropertyAttribute marker that carries no data of its own.
 */
using UnityEngine;


public class ObjectivePointAttribute : PropertyAttribute
{
    public ObjectivePointAttribute()
    {
    }
}

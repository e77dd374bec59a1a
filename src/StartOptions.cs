/*
 * Scene component exposing one serialized startBattle string.
 */
using UnityEngine;

public class StartOptions : MonoBehaviour
{
    public string startBattle;
}

/*
 * Prefab component holding an OptionsData instance set in the inspector.
 */
using UnityEngine;


public class DefaultOptionsBank : MonoBehaviour
{
    public  OptionsData             data;
}

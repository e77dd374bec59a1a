/*
 * Each frame, moves the GlobalSoundManager object found in Awake to this object's position. If no
 * manager exists at Awake, nothing is ever moved.
 */
using UnityEngine;

public class EditorSound : MonoBehaviour
{
    private Transform cameraObject;
    private Transform localTransform;

    private void Awake()
    {
        localTransform = transform;
        GlobalSoundManager findObjectOfType = FindObjectOfType<GlobalSoundManager>();
        if (findObjectOfType != null)
        {
            cameraObject = findObjectOfType.transform;
        }
    }

    private void Update()
    {
        if (cameraObject != null)
        {
            cameraObject.position = localTransform.position;
        }
    }
}

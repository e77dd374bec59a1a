/*
 * Turns a scene marker into ambient sound. On Start, it has SoundSystem load the attached effects
 * for this object, plays them at the object's position, then destroys its own game object.
 */
using UnityEngine;

namespace Sound
{
    public class AmbientEffectSource : MonoBehaviour
    {
        public AmbientSoundEffects ambientSoundEffects;

        //----------------------------------------------------------------------
        public void Start()
        {
            GameObject localGameObject = gameObject;
            IEffectPlayer effectPlayer = SoundSystem.instance.LoadAmbientEffects(localGameObject, ambientSoundEffects);
            Vector3 position = localGameObject.transform.position;
            effectPlayer.PlayAt(position);
            Destroy(gameObject);
        }
    }
}

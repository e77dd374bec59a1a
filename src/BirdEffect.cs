/*
 * Plays the attached ParticleSystem as soon as the object wakes, and destroys the object five
 * seconds after the system's duration has passed.
 */
using Sound;
using UnityEngine;

public class BirdEffect : MonoBehaviour
{
	[HideInInspector]
	public bool isActive;

	ParticleSystem particle;

	public AmbientSoundEffects ambientSoundEffects;

	void Awake()
	{
		particle = GetComponent<ParticleSystem>();
		Play();
	}

	public void Play()
	{
		particle.Play();
		Invoke("Destroy", particle.duration + 5);
	}

	void Destroy()
	{
		Destroy(gameObject);
	}
}

/*
 * Destroys its GameObject once the particle system's lifetime multiplier plus its duration, in
 * seconds, has passed after Awake.
 */
using UnityEngine;

public class AutoDestroyPS : MonoBehaviour {

	float timeLeft;

	void Awake () {

		ParticleSystem.MainModule mainMod = GetComponent<ParticleSystem>().main;
        timeLeft = mainMod.startLifetimeMultiplier + mainMod.duration;

		Destroy (gameObject, timeLeft); 
	}
}

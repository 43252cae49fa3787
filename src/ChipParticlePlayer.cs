/*
 * Plays the ParticleSystem on the Particles entry at an index; out-of-range indices, index 1 and
 * null entries do nothing.
 */
using UnityEngine;

public class ChipParticlePlayer : MonoBehaviour {
    public GameObject[] Particles;
        
    public void PlayParticle (int i) {
        if (Particles.Length > 0 
            && i >= 0 && i < Particles.Length
            && i != 1) {
            if (Particles[i] != null) {
                ParticleSystem system = Particles[i].GetComponent<ParticleSystem>();
                system.Play();				
            }  
        }
    }
}

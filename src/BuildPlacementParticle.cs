/*
 * Attaches a build particle effect, loaded from Resources, just above this object when it starts.
 */
using UnityEngine;

public class BuildPlacementParticle : MonoBehaviour
{
    void Start()
    {
        var buildParticle = Instantiate(Resources.Load<ParticleSystem>("Effects/Build Particle"));
    
        buildParticle.transform.SetParent(transform);

        buildParticle.transform.localPosition = new Vector3(0, 0.55f, 0);
        
        buildParticle.playOnAwake = false;

        // Fast-forwards by global time modulo lifetime, so separately spawned markers show the
        // same phase.
        buildParticle.Simulate(Time.time % buildParticle.startLifetime);

        buildParticle.Play();
    }
}

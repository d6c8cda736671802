/*
 * In edit mode as well as play mode, rewrites newly spawned particles each frame so most of their
 * velocity lies along x. It then sets randomSeed to 2 or 1 from the sign of that x velocity.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
[ExecuteInEditMode]
public class JumpingFishRotation : MonoBehaviour
{
    ParticleSystem system;
    ParticleSystem.Particle[] particles;
    // Use this for initialization
    void Start()
    {
        system = GetComponent<ParticleSystem>();
        // The buffer is sized to maxParticles so GetParticles can copy out every live particle.
        particles = new ParticleSystem.Particle[system.maxParticles];
    }

    // Update is called once per frame
    void Update()
    {
        int numParticles = system.GetParticles(particles);
        for (int i = 0; i < numParticles; i++)
        {
            ParticleSystem.Particle particle = particles[i];
            // startLifetime minus remaining lifetime is the particle's age: 3.0 - 2.95 = 0.05
            // passes, so only particles younger than 0.1 seconds are changed.
            if (particle.startLifetime - particle.lifetime < 0.1f)
            {
                Vector3 velocity = particle.velocity;
                if (Mathf.Abs(velocity.x) < Mathf.Abs(velocity.z))
                {
                    float swap = velocity.z;
                    velocity.z = velocity.x;
                    velocity.x = swap;
                    particle.velocity = velocity;
                }
                if (velocity.x < 0)
                {
                    particle.randomSeed = 2;
                }
                else
                {
                    particle.randomSeed = 1;
                }
                // Particle is a struct, so the edited copy must be stored back before
                // SetParticles.
                particles[i] = particle;
            }
        }
        system.SetParticles(particles, numParticles);
    }
}

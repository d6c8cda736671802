// Stand-in for the Unity engine (UnityEngine): ParticleSystem (+Particle, EmissionModule, MinMaxCurve). Nothing is simulated: the system
// keeps its settings, whether it plays (from Awake, as playOnAwake does, until a non-looping run's duration has passed) and the
// particles handed to SetParticles.
using System;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 velocity { get; set; }
			public float lifetime { get; set; }
			public float startLifetime { get; set; }
			public uint randomSeed { get; set; }
		}

		public struct MinMaxCurve
		{
			public float constant { get; set; }

			public MinMaxCurve(float constant)
			{
				this.constant = constant;
			}

			public static implicit operator MinMaxCurve(float constant)
			{
				return new MinMaxCurve(constant);
			}
		}

		/// <summary>A view of the system's emission settings: changing a copy changes the system, as in Unity.</summary>
		public struct EmissionModule
		{
			readonly ParticleSystem system;

			internal EmissionModule(ParticleSystem system)
			{
				this.system = system;
			}

			public MinMaxCurve rate
			{
				get { return system.emissionRate; }
				set { system.emissionRate = value; }
			}
		}

		MinMaxCurve emissionRate = 10f;
		[NonSerialized] Particle[] particles = new Particle[0];
		[NonSerialized] bool playing;
		[NonSerialized] float startedAt;

		public float duration { get; set; } = 5f;
		public bool loop { get; set; } = true;
		public bool playOnAwake { get; set; } = true;
		public int maxParticles { get; set; } = 1000;

		public EmissionModule emission
		{
			get { return new EmissionModule(this); }
		}

		void Awake()
		{
			if (playOnAwake)
				Play();
		}

		public void Play()
		{
			playing = true;
			startedAt = Time.time;
		}

		public bool IsAlive()
		{
			return playing && (loop || Time.time - startedAt <= duration);
		}

		public int GetParticles(Particle[] buffer)
		{
			int count = Math.Min(buffer.Length, particles.Length);
			Array.Copy(particles, buffer, count);
			return count;
		}

		public void SetParticles(Particle[] buffer, int size)
		{
			particles = new Particle[Math.Min(size, Math.Min(buffer.Length, maxParticles))];
			Array.Copy(buffer, particles, particles.Length);
		}
	}
}

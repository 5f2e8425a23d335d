// Stand-in for the Unity engine: ParticleSystem, a holder of play state and settings (emits nothing,
// so it never holds a particle).
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		float mSimulationSpeed = 1f;

		public bool isPlaying { get; private set; }
		public int particleCount { get { return 0; } }
		public MainModule main { get { return new MainModule(this); } }

		public void Play(bool withChildren = true)
		{
			isPlaying = true;
			if (withChildren)
				ForChildren(ps => ps.isPlaying = true);
		}

		public void Stop()
		{
			isPlaying = false;
			ForChildren(ps => ps.isPlaying = false);
		}

		public void Pause(bool withChildren = true)
		{
			isPlaying = false;
			if (withChildren)
				ForChildren(ps => ps.isPlaying = false);
		}

		public void Clear()
		{
		}

		public void Simulate(float t, bool withChildren)
		{
		}

		public int GetParticles(Particle[] particles)
		{
			return 0;
		}

		public void SetParticles(Particle[] particles, int size)
		{
		}

		void ForChildren(System.Action<ParticleSystem> action)
		{
			foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
			{
				if (ps != this)
					action(ps);
			}
		}

		// As in the engine, the module writes through to its particle system.
		public struct MainModule
		{
			ParticleSystem mSystem;

			internal MainModule(ParticleSystem system)
			{
				mSystem = system;
			}

			public float simulationSpeed
			{
				get { return mSystem.mSimulationSpeed; }
				set { mSystem.mSimulationSpeed = value; }
			}
		}

		public struct Particle
		{
			public float remainingLifetime { get; set; }
		}
	}
}

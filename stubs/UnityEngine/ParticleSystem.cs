// Stand-in for the Unity engine (not the engine itself): ParticleSystem, a holder of its settings; no particles are made.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public float startSize = 1f;
		public float startLifetime = 5f;

		public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color color)
		{
		}
	}
}

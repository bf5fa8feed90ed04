// Stand-in for the Unity engine (not the engine itself): Rigidbody, a holder of its state; there is no physics step.
namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	public class Rigidbody : Component
	{
		public bool useGravity = true;
		public bool isKinematic;
		public bool detectCollisions = true;
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float maxAngularVelocity = 7f;

		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (mode == ForceMode.VelocityChange) velocity += force;
		}

		public void AddTorque(Vector3 torque, ForceMode mode)
		{
			if (mode == ForceMode.VelocityChange) angularVelocity += torque;
		}
	}
}

// Stand-in for the Unity engine (UnityEngine): Collider, CharacterController (+CollisionFlags), Physics, RaycastHit. There is no
// physics world: a raycast hits nothing, and a CharacterController moves its transform freely.
namespace UnityEngine
{
	[System.Flags]
	public enum CollisionFlags
	{
		None = 0,
		Sides = 1,
		Above = 2,
		Below = 4
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
	}

	public class Collider : Component
	{
	}

	public class CharacterController : Collider
	{
		public CollisionFlags Move(Vector3 motion)
		{
			transform.position += motion;
			return CollisionFlags.None;
		}
	}

	public static class Physics
	{
		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		/// <summary>There are no colliders to hit.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default(RaycastHit);
			return false;
		}
	}
}

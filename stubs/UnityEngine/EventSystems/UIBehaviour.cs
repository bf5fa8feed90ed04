// Stand-in for the Unity engine (not the engine itself): UIBehaviour, the base of the UI components.
namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
	}
}

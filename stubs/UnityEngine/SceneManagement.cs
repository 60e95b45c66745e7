// Stands in for UnityEngine.SceneManagement: only `using UnityEngine.SceneManagement;` refers to it
// (the host builds scenes through Host.LoadScene).
namespace UnityEngine.SceneManagement
{
	internal static class SceneManager { }
}

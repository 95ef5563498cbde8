// Stand-in for Unity's UnityEngine.Events and UnityEngine.SceneManagement.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveAllListeners() { calls.Clear(); }
        /// <summary>Calls the listeners in the order they were added.</summary>
        public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Carries only buildIndex and name, where Unity's Scene also has path, isLoaded and other
    /// members.
    /// </summary>
    public struct Scene
    {
        public int buildIndex { get; }
        public string name { get; }
        public Scene(int buildIndex, string name) { this.buildIndex = buildIndex; this.name = name; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() { return Host.activeScene; }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            if (Host.HasScene(sceneBuildIndex)) Host.RequestScene(sceneBuildIndex);
            else Debug.Log("Scene with build index: " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
        }
    }
}

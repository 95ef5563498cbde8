// Stand-in for Game Creator's GameCreator.Core.Singleton<T>.
using UnityEngine;

namespace GameCreator.Core
{
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        /// <summary>The first call makes the one T on a new object that survives scene loads.</summary>
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject(typeof(T).Name);
                    instance = go.AddComponent<T>();
                    DontDestroyOnLoad(go);
                }
                return instance;
            }
        }
    }
}

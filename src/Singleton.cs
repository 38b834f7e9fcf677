/*
 * A generic MonoBehaviour singleton that stores the most recently awakened component as the static
 * instance for T. The instance and i properties throw when none is set, so callers check Exists
 * first.
 */
using UnityEngine;

namespace TrollVisualUpgrade
{
    public class Singleton<T> : MonoBehaviour where T : UnityEngine.Object
    {

        protected static T _instance;

        public static T instance
        {
            get { return i; }
        }

        public static T i
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed instance as missing.
                if (_instance == null)
                {
                    throw new System.Exception("Missing instance on singleton type: " + typeof(T).FullName);
                }

                return _instance;
            }
        }

        void Awake()
        {
            // Each closed type T has its own static field, so a later Awake overwrites the earlier
            // instance.
            _instance = this as T;
        }

        public static bool Exists()
        {
            return _instance != null;
        }

    }
}

namespace Coplanar
{
    using System;
    using UnityEngine;

    public class Singleton<T> where T : new()
    {
        private static readonly object Lock = new object();

        private static T instance;

        public static T Instance
        {
            get { return I; }
            set { instance = value; }
        }

        public static T I
        {
            get
            {
                lock (Lock)
                {
                    // The check and the construction share the lock, so concurrent first reads
                    // build only one object.
                    if (instance == null)
                    {
                        instance = new T();
                    }
                    return instance;
                }
            }
            set { instance = value; }
        }
    }

    /// <summary>
    /// A SingletonMono type carrying this marker, directly or by inheritance, is looked up in the
    /// scene but never created.
    /// </summary>
    public class SingletonNoCreateAttribute : Attribute
    {
    }

    public abstract class SingletonMono<T> : MonoBehaviour where T : MonoBehaviour
    {
        public static bool IsInitializedForTesting = false;

        private static readonly object Lock = new object();
        private static T instance;
        private static bool flagsSet;

        private static bool allowCreate;
        private static bool applicationIsQuitting;

        public static T Instance
        {
            get
            {
                return I;
            }
            set
            {
                I = value;
            }
        }

        public static T I
        {
            get
            {
                if (applicationIsQuitting)
                {
                    Debug.LogWarning("[Singleton] Instance '" + typeof(T) + "' already destroyed on application quit." +
                        " Won't create again - returning null.");
                    return null;
                }

                // The attribute lookup runs once per closed generic type and is cached in
                // allowCreate.
                if (!flagsSet)
                {
                    allowCreate = typeof(T).GetCustomAttributes(typeof(SingletonNoCreateAttribute), true).Length == 0;
                    flagsSet = true;
                }

                lock (Lock)
                {
                    // Unity's overloaded equality makes a destroyed component compare equal to
                    // null, so a destroyed instance triggers a fresh scene search.
                    if (instance == null && !IsInitializedForTesting)
                    {
                        instance = (T)FindObjectOfType(typeof(T));

                        // When duplicates exist, the first one found is returned and nothing is
                        // created.
                        if (FindObjectsOfType(typeof(T)).Length > 1)
                        {
                            Debug.LogError("[Singleton] Something went really wrong " +
                                " - there should never be more than 1 singleton!" +
                                " Reopenning the scene might fix it.");
                            return instance;
                        }

                        if (instance == null && allowCreate)
                        {
                            var singleton = new GameObject();
                            instance = singleton.AddComponent<T>();
                            singleton.name = "(singleton) " + typeof(T);

                            DontDestroyOnLoad(singleton);
                        }
                    }

                    return instance;
                }
            }
            set
            {
                instance = value;
                IsInitializedForTesting = true;
            }
        }

        public void OnApplicationQuit()
        {
            applicationIsQuitting = true;
        }

        public void OnDestroy()
        {
            this.OnSingletonDestroy();
        }

        protected virtual void OnSingletonDestroy()
        {
        }
    }
}

/*
 * Generic base that publishes the derived component as the static instance in Awake. A persistent
 * copy survives scene loads and later duplicates destroy themselves, while a non-persistent copy
 * overwrites the instance.
 */
using UnityEngine;

public class SingletonUI<Instance> : MonoBehaviour where Instance : SingletonUI<Instance>
{
    // singleton instance
    public static Instance instance;
    public bool isPersistant;

    public virtual void Awake()
    {

        
        if (isPersistant)
        {
            if (!instance)
            {
                instance = this as Instance;
            }
            else
            {
                DestroyObject(gameObject);
            }

            DontDestroyOnLoad(gameObject);
        }
        else
        {
            instance = this as Instance;

        }

    }

}

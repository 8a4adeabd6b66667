using UnityEngine;

public class SingletonMonobehaviour<T> : MonoBehaviour where T : SingletonMonobehaviour<T>
{
    protected static T _instance;

    /// <summary>
    /// The first instance becomes _instance. A later one destroys its own GameObject.
    /// </summary>
    protected void EnsureSingleton()
    {
        if (_instance == null)
        {
            _instance = (T)this;
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }
    }
}

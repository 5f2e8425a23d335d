/*
 * Marks its GameObject in Awake so it survives scene loads.
 */
using UnityEngine;

public class FDontDestroyOnLoad : MonoBehaviour
{
    public void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}

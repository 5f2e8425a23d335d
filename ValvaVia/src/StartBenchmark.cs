/*
 * A Unity component whose Start method is empty, so it does nothing.
 */
using UnityEngine;

public class StartBenchmark : MonoBehaviour
{
    void Start()
    {
    }
}

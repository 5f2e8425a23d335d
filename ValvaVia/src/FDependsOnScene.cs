/*
 * Holds a SceneName. Its Awake is empty, and EditorLoadScene only yields once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class FDependsOnScene : MonoBehaviour
{
    public string SceneName;



    public void Awake()
    {
    }

    protected IEnumerator EditorLoadScene()
    {
        yield return null;
    }
}

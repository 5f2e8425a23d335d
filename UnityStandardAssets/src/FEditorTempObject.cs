using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteInEditMode]
public class FEditorTempObject : MonoBehaviour
{
    public void Awake()
    {
        gameObject.ApplyFunctionRecursive((obj) =>
        {
            obj.hideFlags = HideFlags.DontSave;
        });
    }

	public void OnEditorSceneChanged()
	{
		DestroyImmediate(gameObject);
	}
}

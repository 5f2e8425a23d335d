/*
 * Keeps one persistent instance of a Graphy overlay holder across scene loads and offers static
 * calls to query and toggle the overlay. The static holder reference is set only when Awake finds
 * a GraphyManager child, so both static calls do nothing useful before that.
 */
using UnityEngine;
using Tayx.Graphy;
using Tayx.Graphy.Utils;

public class FGraphy : MonoBehaviour
{
	protected static FGraphy mInstance;

	private static GameObject mGraphyGO;

	public static bool IsEnabled
	{
		get
		{
            if (mGraphyGO == null)
            {
                return false;
            }

            // Reports enabled only when the holder object is active in the hierarchy and the
            // manager singleton also says it is active.
            return mGraphyGO.activeInHierarchy && G_Singleton<GraphyManager>.Instance.IsActive;
		}
	}

    public void Awake()
    {
        if (mInstance != null)
        {
            // A later copy destroys itself, so only the first instance and its overlay survive.
            Destroy(gameObject);
            return;
        }

        mInstance = this;
        DontDestroyOnLoad(gameObject);

        // The search includes inactive children, so a disabled manager is still found and then
        // activated.
        GraphyManager manager = GetComponentInChildren<GraphyManager>(true);
        if (manager == null)
        {
            return;
        }

        mGraphyGO = manager.gameObject;
        mGraphyGO.SetActive(true);
    }

	public static void SetEnabled(bool enable)
	{
		if (mGraphyGO == null)
		{
			return;
		}

		if (enable)
		{
			G_Singleton<GraphyManager>.Instance.Enable();
		}
		else
		{
			G_Singleton<GraphyManager>.Instance.Disable();
		}
	}
}

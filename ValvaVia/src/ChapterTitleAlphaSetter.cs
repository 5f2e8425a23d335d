/*
 * Pushes Alpha and WhiteAlpha into the renderer's material as the _Alpha and _WhiteAlpha floats,
 * clamped to 0..1. Each is written only on frames where it differs from its cached copy.
 * Properties and caches all start at 1, so nothing is written until a caller changes a value.
 */
using UnityEngine;

public class ChapterTitleAlphaSetter : MonoBehaviour
{
    protected float mAlpha = 1.0f;
    protected float mWhiteAlpha = 1.0f;
    protected Material mMaterial;

    public float Alpha { get; set; }
    public float WhiteAlpha { get; set; }

    void Awake()
    {
        Alpha = 1.0f;
        WhiteAlpha = 1.0f;
    }

    // Use this for initialization
    void Start()
    {
        // Reading .material gives this renderer its own material instance, so the SetFloat calls
        // affect only this object.
        mMaterial = GetComponent<MeshRenderer>().material;
    }

    // Update is called once per frame
    void Update()
    {
        if (mMaterial == null)
        {
            return;
        }

        if (Alpha != mAlpha)
        {
            Alpha = Mathf.Clamp(Alpha, 0.0f, 1.0f);
            mAlpha = Alpha;

            mMaterial.SetFloat("_Alpha", mAlpha);
        }

        if (WhiteAlpha != mWhiteAlpha)
        {
            WhiteAlpha = Mathf.Clamp(WhiteAlpha, 0.0f, 1.0f);
            mWhiteAlpha = WhiteAlpha;

            mMaterial.SetFloat("_WhiteAlpha", mWhiteAlpha);
        }
    }
}

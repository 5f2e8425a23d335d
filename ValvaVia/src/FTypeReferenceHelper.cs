using UnityEngine;

/// <summary>
/// End users of the framework should avoid instantiating this class directly.
/// </summary>

public class FTypeReferenceHelper {
    // The primary reference (non fully qualified) on this helper.
    protected GameObject mRefToUnityEngine_GameObject;
    /// <summary>
    /// Holds one field per referenced type so these types stay referenced by the build; the fields
    /// are never read or written here.
    /// </summary>
    protected Transform mRefToUnityEngine_Transform;
    protected Shader mRefToUnityEngine_Shader;
    protected Texture2D mRefToUnityEngine_Texture2D;
    protected ParticleSystem mRefToUnityEngine_ParticleSystem;
    protected ParticleSystemRenderer mRefToUnityEngine_ParticleSystemRenderer;
    protected Material mRefToUnityEngine_Material;
    protected CapsuleCollider2D mRefToUnityEngine_CapsuleCollider2D;
    protected SpriteRenderer mRefToUnityEngine_SpriteRenderer;
    /// <summary>
    /// Framework types sit alongside engine types; each name spells out the type it refers to.
    /// </summary>
    protected FAnimator mRefToFAnimator;
    protected FSpriteAnimator mRefToFSpriteAnimator;
    protected Sprite mRefToUnityEngine_Sprite;
    protected PolygonCollider2D mRefToUnityEngine_PolygonCollider2D;
    protected FVisibilityWatcher mRefToFVisibilityWatcher;
}

/*
 * Snapshots the loaded Unity objects of eight types so that objects created between two moments
 * can be found. Sample fills one array per type with Resources.FindObjectsOfTypeAll, which also
 * returns assets and inactive objects, and gives skipped types empty arrays. CreateDiff builds a
 * third sample holding only what the current sample has and the earlier one lacks, and ToString
 * reports counts per type. One static StringBuilder is shared by all instances and by the tracker.
 */
using System.Linq;
using System.Text;

using Object = UnityEngine.Object;
using Resources = UnityEngine.Resources;
using AnimClip = UnityEngine.AnimationClip;
using GameObj = UnityEngine.GameObject;
using Mat = UnityEngine.Material;
using Mesh = UnityEngine.Mesh;
using ParticleSystem = UnityEngine.ParticleSystem;
using Shader = UnityEngine.Shader;
using Texture2D = UnityEngine.Texture2D;
using Transform = UnityEngine.Transform;

public class FUnityObjectSample
{
	/// <summary>
	/// Every user of this shared buffer resets its length first, so text must be turned into a
	/// string before anyone else uses it.
	/// </summary>
	public static StringBuilder StringBuilder { get { return mStringBuilder; } }

	public int TotalObjects
	{
		get { return mAnimationClips.Length + mGameObjects.Length + mMaterials.Length + mMeshes.Length + mParticleSystems.Length + mShaders.Length + mTexture2Ds.Length + mTransforms.Length; }
	}

	public void Sample(string description, bool sampleAnimClip = true, bool sampleGameObject = true, bool sampleMaterial = true,
		bool sampleMesh = true, bool sampleParticleSystem = true, bool sampleShader = true, bool sampleTexture2D = true, bool sampleTransform = true)
	{
		mSampleDescription = string.IsNullOrEmpty(description) ? string.Empty : description;

		// Empty arrays for skipped types let TotalObjects, ToString and CreateDiff work without
		// null checks.
		mAnimationClips = sampleAnimClip ? Resources.FindObjectsOfTypeAll<AnimClip>() : new AnimClip[0];
		mGameObjects = sampleGameObject ? Resources.FindObjectsOfTypeAll<GameObj>() : new GameObj[0];
		mMaterials = sampleMaterial ? Resources.FindObjectsOfTypeAll<Mat>() : new Mat[0];
		mMeshes = sampleMesh ? Resources.FindObjectsOfTypeAll<Mesh>() : new Mesh[0];
		mParticleSystems = sampleParticleSystem ? Resources.FindObjectsOfTypeAll<ParticleSystem>() : new ParticleSystem[0];
		mShaders = sampleShader ? Resources.FindObjectsOfTypeAll<Shader>() : new Shader[0];
		mTexture2Ds = sampleTexture2D ? Resources.FindObjectsOfTypeAll<Texture2D>() : new Texture2D[0];
		mTransforms = sampleTransform ? Resources.FindObjectsOfTypeAll<Transform>() : new Transform[0];
	}

	/// <summary>
	/// Gets the difference between an object sample of the system and an earlier one.
	/// </summary>
	public static FUnityObjectSample CreateDiff(FUnityObjectSample current, FUnityObjectSample previous)
	{
		FUnityObjectSample diff = new FUnityObjectSample();

		StringBuilder.Length = 0;
		// The description names the earlier sample first.
		StringBuilder.AppendFormat("Delta between {0} and {1}", previous.mSampleDescription, current.mSampleDescription);

		diff.mSampleDescription = StringBuilder.ToString();
		// Except is a set difference: previous {A, B} and current {B, C} give {C}. Objects gone
		// since the earlier sample are not listed, and duplicates collapse.
		diff.mAnimationClips = current.mAnimationClips.Except(previous.mAnimationClips).ToArray();
		diff.mGameObjects = current.mGameObjects.Except(previous.mGameObjects).ToArray();
		diff.mMaterials = current.mMaterials.Except(previous.mMaterials).ToArray();
		diff.mMeshes = current.mMeshes.Except(previous.mMeshes).ToArray();
		diff.mParticleSystems = current.mParticleSystems.Except(previous.mParticleSystems).ToArray();
		diff.mShaders = current.mShaders.Except(previous.mShaders).ToArray();
		diff.mTexture2Ds = current.mTexture2Ds.Except(previous.mTexture2Ds).ToArray();
		diff.mTransforms = current.mTransforms.Except(previous.mTransforms).ToArray();
		

		return diff;
	}

	public override string ToString()
	{
		StringBuilder.Length = 0;
		StringBuilder.AppendFormat("\n{0}\n", mSampleDescription);
		StringBuilder.AppendFormat("{0} Total\n", TotalObjects);
		StringBuilder.AppendFormat("\t{0} AnimationClip\n", mAnimationClips.Length);
		StringBuilder.AppendFormat("\t{0} GameObject\n", mGameObjects.Length);
		StringBuilder.AppendFormat("\t{0} Material\n", mMaterials.Length);
		StringBuilder.AppendFormat("\t{0} Mesh\n", mMeshes.Length);
		StringBuilder.AppendFormat("\t{0} ParticleSystem\n", mParticleSystems.Length);
		StringBuilder.AppendFormat("\t{0} Shader\n", mShaders.Length);
		StringBuilder.AppendFormat("\t{0} Texture2D\n", mTexture2Ds.Length);
		StringBuilder.AppendFormat("\t{0} Transform\n\n", mTransforms.Length);
		return StringBuilder.ToString();
	}

	/// <summary>
	/// Every array starts empty, so a sample that was never taken still reports zero counts.
	/// </summary>
	private string mSampleDescription = string.Empty;
	private AnimClip[] mAnimationClips = new AnimClip[0];
	private GameObj[] mGameObjects = new GameObj[0];
	private Mat[] mMaterials = new Mat[0];
	private Mesh[] mMeshes = new Mesh[0];
	private ParticleSystem[] mParticleSystems = new ParticleSystem[0];
	private Shader[] mShaders = new Shader[0];
	private Texture2D[] mTexture2Ds = new Texture2D[0];
	private Transform[] mTransforms = new Transform[0];

	private static StringBuilder mStringBuilder = new StringBuilder(1024);
}

/*
 * Resolves the Layers enum to Unity layer numbers and precomputes, for each of the 32 layers, a
 * bitmask of the layers it collides with. Both tables are built once in the static constructor, so
 * later changes to layer names or Physics ignore settings are not picked up.
 */
using UnityEngine;

// Layers.cs - Auto generated file
public class FPhysicsLayers
{
    protected const int cLayerMax = 32;

    protected static int[] mLayerIndices;
    protected static int[] mLayerCollisionMasks;

    public static int DefaultIndex { get { return mLayerIndices[(int)Layers.Default]; } }
    public static int TransparentFXIndex { get { return mLayerIndices[(int)Layers.TransparentFX]; } }
    public static int IgnoreRaycastIndex { get { return mLayerIndices[(int)Layers.IgnoreRaycast]; } }
    public static int WaterIndex { get { return mLayerIndices[(int)Layers.Water]; } }
    public static int UIIndex { get { return mLayerIndices[(int)Layers.UI]; } }
    public static int GroundIndex { get { return mLayerIndices[(int)Layers.Ground]; } }
    public static int HeroIndex { get { return mLayerIndices[(int)Layers.Hero]; } }
    public static int UnitIndex { get { return mLayerIndices[(int)Layers.Unit]; } }
    public static int ObstaclesIndex { get { return mLayerIndices[(int)Layers.Obstacles]; } }

    public static int GetLayerIndex(Layers layer) { return mLayerIndices[(int)layer]; }
    /// <summary>
    /// Turns a layer number into its single-bit mask, e.g. layer 8 gives 256.
    /// </summary>
    public static int GetLayerMask(Layers layer) { return 1 << GetLayerIndex(layer); }

    public static int GetLayerCollisionMask(Layers layer) { return GetLayerCollisionMaskByIndex(GetLayerIndex(layer)); }
    public static int GetLayerCollisionMaskByIndex(int index) { return mLayerCollisionMasks[index]; }

    static FPhysicsLayers()
    {
        // Enum -> int[]
        string[] arName = System.Enum.GetNames(typeof(Layers));
        int length = arName.Length;
        mLayerIndices = new int[length];

        // Index i holds the layer for the i-th enum name, which matches (int)layer lookups only
        // while the enum values run 0, 1, 2 and so on.
        for (int i = 0; i < length; ++i)
        {
            mLayerIndices[i] = LayerMask.NameToLayer(arName[i]);
        }
        // The Unity layer name contains a space that an enum identifier cannot, so this entry is
        // looked up by its literal name.
        mLayerIndices[(int)Layers.IgnoreRaycast] = LayerMask.NameToLayer("Ignore Raycast");

        // build collision masks
        mLayerCollisionMasks = new int[cLayerMax];
        for (int i = 0; i < cLayerMax; ++i)
        {
            int Mask =0;

            for (int j = 0; j < cLayerMax; ++j)
            {
                // Bit j is set when layers i and j collide; e.g. if layers 8 and 9 ignore each
                // other, the mask for 8 lacks bit 9 (512).
                if (!Physics.GetIgnoreLayerCollision(i, j))
                {
                    Mask |= (1 << j);
                }
            }

            mLayerCollisionMasks[i] = Mask;
        }
    }
}

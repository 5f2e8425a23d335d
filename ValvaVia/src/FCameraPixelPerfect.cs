/*
 * Sets up an orthographic camera for pixel-snapped rendering. Before culling it trims odd pixel
 * sizes to even, picks a whole-number scale from the screen height, and sets the ortho size so one
 * world unit spans PixelsPerUnit times that scale in pixels. It then snaps the position to the
 * pixel grid, and OnPostRender restores the real position so the snap only affects rendering.
 */
using UnityEngine;

public class FCameraPixelPerfect : MonoBehaviour
{
    public int ReferenceResolutionX = 480;
    public int ReferenceResolutionY = 270;
    public int PixelsPerUnit = 64;

    public Rect TargetViewport = new Rect(0, 0, 1f, 1f);

    protected Camera mCamera;

    public Camera Camera
    {
        get { return mCamera; }
    }

    public void Awake()
    {
        mCamera = this.GetComponent<Camera>();
    }

    protected Vector3 RoundToPixel(Vector3 position, float factor)
    {
        // The grid step is one screen pixel in world units: with 64 pixels per unit and factor 4,
        // the step is 1/256.
        var pixelSize = 1f / PixelsPerUnit;
        pixelSize /= factor;

        Vector3 ret;

        ret.x = Mathf.Round(position.x / pixelSize) * pixelSize;
        ret.y = Mathf.Round(position.y / pixelSize) * pixelSize;
        ret.z = Mathf.Round(position.z / pixelSize) * pixelSize;

        return ret;
    }

    public void Update()
    {
    }

    protected Vector3 mPreCullCameraPos;
    protected void OnPreCull()
    {
        // without this, our viewport is off
        Camera.rect = TargetViewport;

        bool pixelHeightIsOdd = (Camera.pixelHeight % 2 != 0);
        bool pixelWidthIsOdd = (Camera.pixelWidth % 2 != 0);

        if (pixelHeightIsOdd || pixelWidthIsOdd)
        {
            var rect = Camera.pixelRect;
            if (pixelHeightIsOdd) { rect.height = Camera.pixelHeight - 1; }
            if (pixelWidthIsOdd) { rect.width = Camera.pixelWidth - 1; }
            mCamera.pixelRect = rect;
        }

        // no matter what, we start off having the camera produce the exact same vertical resolution of the source, as
        // long as were not in widescreen
        float shrinkFactor = Mathf.Round(mCamera.pixelHeight / ReferenceResolutionY);

        // The scale above comes from integer division, so 1080 / 270 = 4 and 800 / 270 = 2;
        // heights below 270 pixels give 0, which is raised to 1 here.
        if (shrinkFactor < 1)
        {
            shrinkFactor = 1;
        }

        int pixelHeight = mCamera.pixelHeight;
        // With a height of 1080 and a scale of 4: 0.5 * 1080 / (4 * 64) = 2.109375 world units of
        // half-height.
        float orthoSize = 0.5f * (float)pixelHeight / (shrinkFactor * (float)PixelsPerUnit);
        mCamera.orthographicSize = orthoSize;

        // Saved so OnPostRender can undo the snap after this frame renders.
        mPreCullCameraPos = this.transform.position;
        this.transform.position = RoundToPixel(this.transform.position, shrinkFactor);
    }

    protected void OnPostRender()
    {
        this.transform.position = mPreCullCameraPos;
    }
}

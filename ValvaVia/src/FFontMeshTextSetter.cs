/*
 * Each frame, copies the public Text field into a sibling FFontMesh when it has changed. It does
 * nothing if no FFontMesh was found at Start.
 */
using UnityEngine;

public class FFontMeshTextSetter : MonoBehaviour
{
    public string Text;

    /// <summary>
    /// Last value pushed to the mesh, compared against Text to detect edits.
    /// </summary>
    protected string mText = "";

    protected FFontMesh mFontMesh;

    private void Start()
    {
        this.mFontMesh = base.GetComponent<FFontMesh>();
    }

    private void Update()
    {
        if (this.mFontMesh == null)
        {
            return;
        }
        if (this.Text != this.mText)
        {
            this.mText = this.Text;
            this.mFontMesh.Text = this.mText;
            this.mFontMesh.UpdateMesh();
        }
    }
}

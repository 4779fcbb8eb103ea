/*
 * Registers with the scene's IsoHandler in Start and removes itself in OnDestroy, carrying the
 * fields the handler writes each frame and its sorting graph. With IsoPerspective set, LinkedImage
 * is moved under the object named "IsoWorld" and its local rotation is reset. A sprite with
 * IsoRadius 0 gets a radius from its mesh bounds.
 */
using System.Collections.Generic;
using UnityEngine;

public class IsoItem : MonoBehaviour {
    public enum IsoTypes
    {
        Sprite,
        Object
    }

    public Vector3 CameraSpace;
    public float SetDepth;
    public GameObject LinkedImage;
    public float IsoRadius;
    public bool IsoPerspective;

    /// <summary>
    /// IsoHandler clears and refills this each frame with the items that must be placed nearer the
    /// camera than this one.
    /// </summary>
    internal HashSet<IsoItem> Behind = new HashSet<IsoItem>();
    internal bool MarkTemp;
    internal bool MarkPerm;

    public bool AllowMovedFlag;

    public IsoTypes IsoType;

    public Vector3 lastPos = new Vector3();

    // Start is called before the first frame update
    void Start() {
        IsoHandler iso = FindObjectOfType<IsoHandler>();
        iso.AddIsoItem(this);

        if(IsoPerspective)
        {
            GameObject parent = GameObject.Find("IsoWorld");
            LinkedImage.transform.parent = parent.transform;
            LinkedImage.transform.localRotation = Quaternion.identity;
        }

        if(IsoType == IsoTypes.Sprite && IsoRadius == 0)
        {
            MeshFilter mf = LinkedImage.GetComponent<MeshFilter>();
            if(mf != null)
            {
                mf.sharedMesh.RecalculateBounds();

                // Farthest reach from the mesh origin along any single axis, |center| + extent;
                // center (0,1,0) with extents (0.5,1,0.1) gives max(0.5, 2, 0.1) = 2.
                float maxDist = Mathf.Max(Mathf.Abs(mf.sharedMesh.bounds.center.x) + Mathf.Abs(mf.sharedMesh.bounds.extents.x),
                    Mathf.Abs(mf.sharedMesh.bounds.center.y) + Mathf.Abs(mf.sharedMesh.bounds.extents.y));
                maxDist = Mathf.Max(maxDist, Mathf.Abs(mf.sharedMesh.bounds.center.z) + Mathf.Abs(mf.sharedMesh.bounds.extents.z));

                IsoRadius = maxDist;
            }
        }
    }

    void OnDestroy()
    {
        IsoHandler iso = FindObjectOfType<IsoHandler>();
        iso.RemoveIsoItem(this);
    }

    // Update is called once per frame
    void Update() {
    }
}

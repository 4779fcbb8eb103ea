/*
 * Keeps a registry of IsoItems and, after each frame's updates, computes an order for them and
 * moves each item's LinkedImage to a camera distance that matches it. Sprites gain edges from
 * raycasts along the camera's view axis. Objects are chained by the viewport depth of their
 * images. A depth-first topological sort (Visit) then places every item farther from the camera
 * than all items in its Behind set, handing out distances from 10 upward in steps of 0.01.
 * IsoItems add and remove themselves through AddIsoItem and RemoveIsoItem.
 */
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class IsoHandler : MonoBehaviour {

    public int ChunksX = 40;
    public int ChunksY = 40;

    Camera mainCamera;

    int numChunks;

    List<List<IsoItem>> chunks;

    /// <summary>
    /// The set is checked first on every add and remove, so each item appears at most once in each
    /// list.
    /// </summary>
    HashSet<IsoItem> items = new HashSet<IsoItem>();
    List<IsoItem> spriteList = new List<IsoItem>();
    List<IsoItem> objectList = new List<IsoItem>();
    List<IsoItem> allList = new List<IsoItem>();

    // Start is called before the first frame update
    void Start() {
        numChunks = ChunksX * ChunksY;
        mainCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
        // Orthographic sorting orders transparent objects by distance along the camera's view
        // direction instead of from the camera position.
        mainCamera.transparencySortMode = TransparencySortMode.Orthographic;

        chunks = new List<List<IsoItem>>();
        for (int i = 0; i < numChunks; ++i)
        {
            chunks.Add(new List<IsoItem>());
        }
    }

    public void AddIsoItem(IsoItem item)
    {
        if (items.Add(item))
        {
            if (item.IsoType == IsoItem.IsoTypes.Sprite)
            {
                spriteList.Add(item);
            }
            else
            {
                objectList.Add(item);
            }
            allList.Add(item);
        }
    }

    public void RemoveIsoItem(IsoItem item)
    {
        if (items.Remove(item))
        {
            if (item.IsoType == IsoItem.IsoTypes.Sprite)
            {
                spriteList.Remove(item);
            }
            else
            {
                objectList.Remove(item);
            }
            allList.Remove(item);
        }
    }

    float nextDepth;
    Vector3 camForward;
    Vector3 camRight;
    Vector3 camUp;
    Vector3 camPos;

    List<IsoItem> ordered = new List<IsoItem>();

    /// <summary>
    /// Larger viewport z, meaning farther from the camera, sorts first; equal z compares as 0.
    /// </summary>
    int ItemSort(IsoItem a, IsoItem b)
    {
        float diff = b.CameraSpace.z - a.CameraSpace.z;
        if (diff > 0)
            return 1;
        else if (diff < 0)
            return -1;
        return 0;
    }

    void LateUpdate() {
        camForward = mainCamera.transform.forward;
        camRight = mainCamera.transform.right;
        camUp = mainCamera.transform.up;
        camPos = mainCamera.transform.position;

        ordered.Clear();
        // Distance given to the first item Visit finishes, which is the nearest; each later item
        // is 0.01 farther.
        nextDepth = 10;

        // All edges and visit marks are rebuilt from scratch every frame, so they are reset here
        // first.
        for(int i = 0; i < spriteList.Count; i++)
        {
            spriteList[i].Behind.Clear();
            spriteList[i].MarkTemp = false;
            spriteList[i].MarkPerm = false;
        }

        for (int i = 0; i < objectList.Count; i++)
        {
            objectList[i].Behind.Clear();
            objectList[i].MarkTemp = false;
            objectList[i].MarkPerm = false;
        }

        Ray ray = new Ray();
        ray.direction = camForward;

        Ray reverseRay = new Ray();
        reverseRay.direction = -camForward;

        var mask = LayerMask.GetMask("iso_piece", "leaf", "player_controller");

        RaycastHit hit = new RaycastHit();

        for (int i = 0, num = spriteList.Count; i < num; i++)
        {
            var s = spriteList[i];
            s.CameraSpace = mainCamera.WorldToViewportPoint(s.transform.position);
            var origin = s.transform.position;
            reverseRay.origin = origin;
            ray.origin = origin;

            // Casts from the sprite toward the camera no farther than the sprite's own camera
            // distance; the first IsoItem in between must end up nearer than the sprite.
            bool hitFlag = Physics.Raycast(reverseRay, out hit, s.CameraSpace.z, mask);

            
            if (hitFlag)
            {
                // A hit on a child collider resolves to its owning IsoItem; a collider without one
                // adds no edge.
                var hitIso = hit.collider.GetComponentInParent<IsoItem>();
                if (hitIso != null)
                {
                    s.Behind.Add(hitIso);
                }
            }

            // Casts away from the camera up to 50 units; the first IsoItem behind the sprite gets
            // the sprite in its Behind set, so it is placed farther than the sprite.
            hitFlag = Physics.Raycast(ray, out hit, 50, mask);
            if (hitFlag)
            {
                var hitIso = hit.collider.GetComponentInParent<IsoItem>();
                if (hitIso != null)
                {
                    hitIso.Behind.Add(s);
                }
            }
        }

        for (int i = 0; i < objectList.Count; i++)
        {
            var item = objectList[i];
            // Objects are ranked by their LinkedImage's position, not by their own transform.
            item.CameraSpace = mainCamera.WorldToViewportPoint(item.LinkedImage.transform.position);
        }

        objectList.Sort(ItemSort);
        // Only neighbours are linked: after sorting farthest first, each object points to the next
        // nearer one, giving one chain over all objects.
        for (int i = 0; i < objectList.Count - 1; i++)
        {
            objectList[i].Behind.Add(objectList[i + 1]);
        }

        // After each Visit the inner loop skips every item already finished; the --i cancels the
        // outer ++i so the next pass starts on the first unfinished item, and the loop ends when
        // none remain.
        for (int i = 0, num = allList.Count; i < num; i++)
        {
            var item = allList[i];
            Visit(item);
            for (; i < num && allList[i].MarkPerm; ++i) { }
            --i;
        }
    }

    /// <summary>
    /// Depth-first visit: MarkTemp is set while the Behind items are visited, and MarkPerm once the
    /// item has its distance. Reaching an item that is still MarkTemp means a cycle; that item is
    /// marked done without a distance or a move this frame.
    /// </summary>
    void Visit(IsoItem item)
    {
        if (item.MarkPerm)
            return;
        if (item.MarkTemp)
        {
            item.MarkTemp = false;
            item.MarkPerm = true;
            return;
        }

        item.MarkTemp = true;

        foreach (var b in item.Behind)
        {
            Visit(b);
        }

        item.MarkTemp = false;
        item.MarkPerm = true;
        item.SetDepth = nextDepth;
        var cameraSpace = item.CameraSpace;
        cameraSpace.z = nextDepth;
        // ViewportToWorldPoint reads z as the distance in world units from the camera, so the
        // image keeps its screen position but sits nextDepth units away: the first finished item
        // at 10, the third at 10.02.
        item.LinkedImage.transform.position = mainCamera.ViewportToWorldPoint(cameraSpace);

        nextDepth += 0.01f;
    }
}

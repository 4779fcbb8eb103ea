/*
 * Scatters leaves on the ground once, at Start. Random points in a horizontal circle of Radius
 * around this object are probed by downward raycasts from 20 units up against the iso_piece layer.
 * A random leaf prefab is placed just above each hit whose surface is flat enough.
 */
using UnityEngine;

public class LeafGenerator : MonoBehaviour {
    public LeafPhysics[] Leafs;

    public float Radius = 6;
    public float Num = 500;

    // Start is called before the first frame update
    void Start() {
        int numSpawned = 0;
        var ray = new Ray();
        ray.direction = Vector3.down;
        RaycastHit hit = new RaycastHit();
        int mask = LayerMask.GetMask("iso_piece");
        // Stops at Num leaves or after 1000 attempts, so misses and steep hits can leave fewer
        // than Num.
        for (int i = 0;Num > numSpawned && i < 1000; ++i) {
            var randVec2 = Random.insideUnitCircle;
            var startPos = transform.position + new Vector3(randVec2.x * Radius, 20, randVec2.y * Radius);
            ray.origin = startPos;
            var hitOk = Physics.Raycast(ray, out hit, 40, mask);
            if (hitOk)
            {
                // normal.y above 0.6 accepts surfaces tilted less than about 53 degrees from
                // horizontal.
                if (hit.normal.y > 0.6f)
                {
                    var leaf = Instantiate(Leafs[Random.Range(0, Leafs.Length)]);
                    leaf.transform.position = hit.point + Vector3.up * 0.03f;
                    leaf.transform.rotation = Quaternion.Euler(new Vector3(0, Random.value * 360, 0));
                    float scale = Random.Range(0.9f, 1.3f);
                    leaf.transform.localScale = new Vector3(scale, scale, scale);
                    ++numSpawned;
                }
            }
        }
    }

    // Update is called once per frame
    void Update() {
    }
}

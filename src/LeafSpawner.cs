/*
 * Spawns leaves continuously, Rate per second, at random points on a horizontal disc of Radius
 * around this object. Each leaf gets a random prefab, a random yaw, a tilt of up to ±12.5 degrees
 * on X and Z, and a uniform scale from 0.9 to 1.3.
 */
using System.Collections.Generic;
using UnityEngine;

public class LeafSpawner : MonoBehaviour {
    public LeafPhysics[] Leafs;

    float time = 0;
    public float Radius = 3;
    public float Rate = 5;

    List<LeafPhysics> leaves = new List<LeafPhysics>();

    // Start is called before the first frame update
    void Start() {
    
    }

    // Update is called once per frame
    void Update() {
        // With Rate 0 this is infinite in float math, so nothing spawns.
        float timePerSpawn = 1.0f / Rate;
        time += Time.deltaTime;
        // Leftover time carries over, so one long frame can spawn several leaves: at Rate 5 (0.2 s
        // each), a 0.45 s frame spawns two and keeps 0.05.
        while (time > timePerSpawn)
        {
            time -= timePerSpawn;
            Vector2 unit = Random.insideUnitCircle;
            var startPos = transform.position + new Vector3(unit.x * Radius, 0, unit.y * Radius);
            var leaf = Instantiate(Leafs[Random.Range(0, Leafs.Length)]);
            leaves.Add(leaf);
            leaf.transform.position = startPos;
            leaf.transform.rotation = Quaternion.Euler(new Vector3((Random.value - 0.5f) * 25, Random.value * 360, (Random.value-0.5f)*25));
            float scale = Random.Range(0.9f, 1.3f);
            leaf.transform.localScale = new Vector3(scale, scale, scale);
        }
    }
}

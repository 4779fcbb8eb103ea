/*
 * Simulates a drifting leaf on its Rigidbody. While the leaf moves faster than 0.1 units per
 * second, it gets an upward force at four points that opposes its vertical speed, each point
 * scaled by its own drifting random factor. It also gets sideways thrust and torque that grow with
 * falling speed, plus horizontal damping. TweeningForce supplies the drifting factors. A leaf that
 * drops below y = -5 destroys itself.
 */
using UnityEngine;

[SelectionBase]
public class LeafPhysics : MonoBehaviour {
    /// <summary>
    /// A random value that moves toward a random target at a random speed, then picks a new target
    /// and speed on arrival; Current always stays within [min, max].
    /// </summary>
    class TweeningForce
    {
        float min;
        float max;
        float minMoveSpeed;
        float maxMoveSpeed;
        float current;
        float target;
        float speed;

        public TweeningForce(float min, float max, float minMoveSpeed, float maxMoveSpeed)
        {
            this.min = min;
            this.max = max;
            this.minMoveSpeed = minMoveSpeed;
            this.maxMoveSpeed = maxMoveSpeed;

            current = Random.Range(min, max);
            UpdateTarget();
        }

        public float Current { get { return current; } }

        void UpdateTarget()
        {
            target = Random.Range(min, max);
            speed = Random.Range(minMoveSpeed, maxMoveSpeed);
        }

        public void Update(float timeElapsed)
        {
            float timeSpeed = speed * timeElapsed;
            // If this step would reach or pass the target, it snaps to it, so current never
            // overshoots.
            if(timeSpeed >= System.Math.Abs(current - target))
            {
                current = target;
                UpdateTarget();
            }
            else
            {
                // In this branch the distance exceeds timeSpeed, so the clamp gives a full step
                // toward the target: current 0.2, target 0.8, speed 1, dt 0.1 gives 0.3.
                float toAdd = System.Math.Max(-timeSpeed, System.Math.Min(timeSpeed, target - current));
                current += toAdd;
            }
        }
    }
    Rigidbody body;

    public bool Debug = false;

    TweeningForce PlusX;
    TweeningForce MinusX;
    TweeningForce PlusZ;
    TweeningForce MinusZ;

    TweeningForce TorqueX;
    TweeningForce TorqueZ;

    public float TorqueScale = 1;
    public float TorqueBounds = 5;
    public float TorqueSideScale = 1;

    public float SideRestitution = 0.5f;
    public float BaseWindForce = 10;

    public float AnglePow = 2;

    // Start is called before the first frame update
    void Start() {
        body = GetComponentInChildren<Rigidbody>();
        PlusX = new TweeningForce(0, 1, 0.5f, 2);
        MinusX = new TweeningForce(0, 1, 0.5f, 2);
        PlusZ = new TweeningForce(0, 1, 0.5f, 2);
        MinusZ = new TweeningForce(0, 1, 0.5f, 2);

        TorqueX = new TweeningForce(-1, 1, 0.5f, 2);
        TorqueZ = new TweeningForce(-1, 1, 0.5f, 2);
    }

    // Update is called once per frame
    void Update() {
        var vel = body.velocity;
        // sqrMagnitude 0.01 is a speed of 0.1; below that no force is applied and the factors stop
        // advancing.
        if (vel.sqrMagnitude > 0.01f)
        {
            PlusX.Update(Time.deltaTime);
            MinusX.Update(Time.deltaTime);
            PlusZ.Update(Time.deltaTime);
            MinusZ.Update(Time.deltaTime);
            TorqueX.Update(Time.deltaTime);
            TorqueZ.Update(Time.deltaTime);

            bool printFlag = false;
            if (Debug)
            {
                printFlag = true;
            }

            // Force scales with downward speed and with flatness, |up.y|^AnglePow: a flat leaf
            // falling at 2 with BaseWindForce 10 gets 20 up; an edge-on leaf gets none, and a
            // rising leaf is pushed down.
            float verticalForce = BaseWindForce * Mathf.Pow(Mathf.Abs(transform.up.y), AnglePow) * -vel.y;


            // The maximum of a one-element array is just verticalForce.
            float force = Mathf.Max(new float[] { verticalForce});

            // Points 0.4 units along world ±X and ±Z each get 1 to 2 times the force, because each
            // factor lies in [0, 1]; unequal factors tip the leaf.
            body.AddForceAtPosition(Vector3.up * force * (1 + PlusX.Current), transform.position + Vector3.right * 0.4f);
            body.AddForceAtPosition(Vector3.up * force * (1 + MinusX.Current), transform.position - Vector3.right * 0.4f);
            body.AddForceAtPosition(Vector3.up * force * (1 + PlusZ.Current), transform.position + Vector3.forward * 0.4f);
            body.AddForceAtPosition(Vector3.up * force * (1 + MinusZ.Current), transform.position - Vector3.forward * 0.4f);


            // The negated horizontal tilt of the leaf's normal; AddRelativeForce applies it along
            // the leaf's local axes, scaled by downward speed, which is 0 while rising.
            var sidewaysX = -transform.up.x;
            var sidewaysZ = -transform.up.z;
            var sidewaysThrust = System.Math.Max(0, -body.velocity.y);
            body.AddRelativeForce(new Vector3(sidewaysX * TorqueSideScale, 0, sidewaysZ * TorqueSideScale) * sidewaysThrust);


            // Tilt-driven torque is clamped to ±TorqueBounds, with X weighted 1.2, plus a random
            // wobble of up to ±0.5, all scaled by downward speed.
            body.AddRelativeTorque(new Vector3(
                Mathf.Max(-TorqueBounds, Mathf.Min(TorqueBounds, sidewaysX * TorqueScale * 1.2f)) + TorqueX.Current * 0.5f, 
                0,
                Mathf.Max(-TorqueBounds, Mathf.Min(TorqueBounds, sidewaysZ * TorqueScale)) + TorqueZ.Current * 0.5f
                ) * sidewaysThrust);

            // Opposes horizontal velocity so sideways drift dies down.
            body.AddForce(new Vector3(-body.velocity.x, 0, -body.velocity.z) * SideRestitution);
        }

        // Below y = -5 the whole leaf is destroyed.
        if(transform.position.y < -5)
        {
            GameObject.Destroy(gameObject);
        }
    }
}

// Stand-in for the Unity engine (UnityEngine): layers, axis-aligned box colliders, raycasts, a plain
// rigid body step and a character controller that stands on what is under it. Written here from the
// game scripts' calls; not Unity's physics.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>The project's layer names; a name not yet there is added.</summary>
        static List<string> names = new List<string> { "Default" };

        public static int NameToLayer(string layerName)
        {
            if (!names.Contains(layerName))
                names.Add(layerName);
            return names.IndexOf(layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            return layerNames.Aggregate(0, (mask, layerName) => mask | 1 << NameToLayer(layerName));
        }
    }

    public class Collider : Component { }

    /// <summary>Axis-aligned, center and size about the object's position.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);

        /// <summary>Where a ray enters the box and the face it enters; none from inside.</summary>
        internal bool Cast(Vector3 origin, Vector3 direction, out float enter, out Vector3 normal)
        {
            Vector3 min = transform.position + center - size / 2, max = min + size;
            float exit = float.PositiveInfinity;
            enter = float.NegativeInfinity;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(direction[i]) < 1e-7f)
                {
                    if (origin[i] < min[i] || origin[i] > max[i])
                        return false;
                    continue;
                }
                float near = (min[i] - origin[i]) / direction[i], far = (max[i] - origin[i]) / direction[i];
                if (near > far)
                    (near, far) = (far, near);
                if (near > enter)
                {
                    enter = near;
                    normal = Vector3.zero;
                    normal[i] = -Math.Sign(direction[i]);
                }
                exit = Math.Min(exit, far);
            }
            return enter >= 0 && enter <= exit;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(ray, out hitInfo, maxDistance, layerMask, null);
        }

        /// <summary>The nearest box on the mask's layers within maxDistance, but those of ignore.</summary>
        internal static bool Cast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, GameObject ignore)
        {
            hitInfo = new RaycastHit { distance = float.PositiveInfinity };
            Vector3 direction = ray.direction.normalized;
            foreach (BoxCollider box in GameObject.Live<BoxCollider>())
            {
                if (box.gameObject != ignore && (layerMask & 1 << box.gameObject.layer) != 0
                    && box.Cast(ray.origin, direction, out float distance, out Vector3 normal)
                    && distance <= maxDistance && distance < hitInfo.distance)
                {
                    hitInfo = new RaycastHit { collider = box, point = ray.origin + direction * distance, normal = normal, distance = distance };
                }
            }
            return hitInfo.collider != null;
        }
    }

    /// <summary>Mass 1; forces and torques add up over a frame and act in the physics step.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        Vector3 force;
        Vector3 torque;

        public void AddForce(Vector3 f) { force += f; }
        public void AddRelativeForce(Vector3 f) { force += transform.rotation * f; }
        public void AddRelativeTorque(Vector3 t) { torque += transform.rotation * t; }

        public void AddForceAtPosition(Vector3 f, Vector3 position)
        {
            force += f;
            torque += Vector3.Cross(position - transform.position, f);
        }

        /// <summary>A step that meets another object's collider rests there, still.</summary>
        internal void Step(float deltaTime)
        {
            velocity += (Physics.gravity + force) * deltaTime;
            angularVelocity += torque * deltaTime;
            force = torque = Vector3.zero;
            Vector3 motion = velocity * deltaTime;
            if (Physics.Cast(new Ray(transform.position, motion), out RaycastHit hit, motion.magnitude, ~0, gameObject))
            {
                transform.position = hit.point;
                velocity = angularVelocity = Vector3.zero;
                return;
            }
            transform.position += motion;
            transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * deltaTime * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
        }
    }

    public class CharacterController : Collider
    {
        /// <summary>Contact distance: ground this far above or below the step is stood on.</summary>
        const float Skin = 0.08f;

        public bool isGrounded { get; private set; }

        /// <summary>
        /// Moves by motion, standing on a collider of another object met under it; as in Unity, a
        /// move with no downward part meets nothing below and is not grounded.
        /// </summary>
        public void Move(Vector3 motion)
        {
            Vector3 target = transform.position + motion;
            var down = new Ray(new Vector3(target.x, transform.position.y + Skin, target.z), Vector3.down);
            isGrounded = false;
            if (motion.y < 0 && Physics.Cast(down, out RaycastHit hit, 2 * Skin - motion.y, ~0, gameObject))
            {
                target.y = hit.point.y;
                isGrounded = true;
            }
            transform.position = target;
        }
    }
}

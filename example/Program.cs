// The start: does the engine's part that Unity would, on the engine stand-in in stubs/. It builds
// the garden scene that the scripts look for and runs its frames, holding pad First's left stick and
// pressing Start on pad Second, and prints what the scripts did. No scene file and no art: sprite
// sheets are blank textures of the right size and images are one shared quad.
using System;
using System.Linq;
using PlayerInput;
using UnityEngine;
using XboxCtrlrInput;

public static class GardenScene
{
    public const float FrameTime = 1 / 60f;

    static readonly Mesh Quad = MakeQuad();

    static Mesh MakeQuad()
    {
        var mesh = new Mesh();
        mesh.vertices = new[] { new Vector3(0.5f, 0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0) };
        mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
        return mesh;
    }

    public static void RunSeconds(float seconds)
    {
        for (int i = (int)MathF.Round(seconds / FrameTime); i > 0; i--)
            Engine.RunFrame(FrameTime);
    }

    /// <summary>"Main Camera" looking down at an isometric angle, "IsoWorld" turned with it, an IsoHandler.</summary>
    public static Camera AddCamera()
    {
        var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        camera.orthographicSize = 10;
        camera.transform.rotation = Quaternion.Euler(30, 45, 0);
        camera.transform.position = camera.transform.forward * -50;
        new GameObject("IsoWorld").transform.rotation = camera.transform.rotation;
        new GameObject("IsoHandler").AddComponent<IsoHandler>();
        return camera;
    }

    /// <summary>An object on a layer with a box collider, an IsoItem and a child image.</summary>
    public static IsoItem AddItem(string name, string layer, Transform parent, Vector3 center, Vector3 size)
    {
        var item = new GameObject(name) { layer = LayerMask.NameToLayer(layer) };
        item.transform.parent = parent;
        var box = item.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        var image = new GameObject(name + " image");
        image.transform.parent = item.transform;
        image.AddComponent<MeshFilter>().sharedMesh = Quad;
        image.AddComponent<MeshRenderer>();
        var iso = item.AddComponent<IsoItem>();
        iso.LinkedImage = image;
        return iso;
    }

    /// <summary>Flat iso_piece ground with its top at y 0.</summary>
    public static GameObject AddGround(float size)
    {
        var ground = AddItem("Ground", "iso_piece", null, new Vector3(0, -0.5f, 0), new Vector3(size, 1, size));
        ground.IsoType = IsoItem.IsoTypes.Object;
        return ground.gameObject;
    }

    public static LeafPhysics AddLeaf(Transform parent)
    {
        var leaf = AddItem("Leaf", "leaf", parent, Vector3.zero, new Vector3(0.8f, 0.02f, 0.8f)).gameObject;
        leaf.AddComponent<Rigidbody>();
        leaf.AddComponent<LeafHandler>();
        var physics = leaf.AddComponent<LeafPhysics>();
        physics.BaseWindForce = 2;
        return physics;
    }

    public static PlayerController AddPlayer(string name, Transform parent)
    {
        var iso = AddItem(name, "player_controller", parent, new Vector3(0, 0.5f, 0), new Vector3(1, 2, 1));
        iso.IsoPerspective = true;
        iso.gameObject.AddComponent<CharacterController>();
        var anim = iso.gameObject.AddComponent<AnimationHandler>();
        anim.Target = iso.LinkedImage;
        anim.Animations = new[] { Sheet("Walk", 256), Sheet("Rake", 512) };
        return iso.gameObject.AddComponent<PlayerController>();
    }

    public static AnimationInfo Sheet(string name, int width)
    {
        return new AnimationInfo { Name = name, Sheet = new Texture2D(width, 192), Frames = 3, Offset = new Vector2(32, 60) };
    }

    /// <summary>Templates live under an inactive parent, so they never run nor are found.</summary>
    public static Transform AddTemplates()
    {
        var templates = new GameObject("Templates");
        templates.SetActive(false);
        return templates.transform;
    }

    public static InputManager Build()
    {
        AddCamera();
        GameObject ground = AddGround(40);
        AddPlayer("Player", null);
        Transform templates = AddTemplates();
        LeafPhysics leaf = AddLeaf(templates);
        var input = new GameObject("InputManager").AddComponent<InputManager>();
        input.PlayerPrefab = AddPlayer("Player", templates);
        var generator = ground.AddComponent<LeafGenerator>();
        generator.Leafs = new[] { leaf };
        generator.Num = 30;
        var spawner = new GameObject("LeafSpawner").AddComponent<LeafSpawner>();
        spawner.transform.position = new Vector3(-4, 2, -4);
        spawner.Leafs = new[] { leaf };
        return input;
    }

    public static void Main()
    {
        InputManager input = Build();
        XCI.SetAxis(XboxController.First, XboxAxis.LeftStickX, 1);
        for (int second = 1; second <= 8; second++)
        {
            if (second == 2)
            {
                XCI.Buttons.Set((XboxController.Second, XboxButton.Start), true);
                Engine.RunFrame(FrameTime);
                XCI.Buttons.Set((XboxController.Second, XboxButton.Start), false);
                RunSeconds(1 - FrameTime);
                XCI.SetAxis(XboxController.First, XboxAxis.LeftStickX, 0);
            }
            else
            {
                RunSeconds(1);
            }

            Console.WriteLine($"after {second} s:");
            int id = 1;
            foreach (PlayerController player in input.ActivePlayers)
            {
                var anim = player.GetComponent<AnimationHandler>();
                Console.WriteLine($"  player {id++} at {player.transform.position}, facing {anim.Dir}, frame {anim.Frame}");
            }
            Rigidbody[] leaves = UnityEngine.Object.FindObjectsOfType<Rigidbody>();
            int lying = leaves.Count(l => l.velocity.sqrMagnitude == 0);
            Console.WriteLine($"  leaves: {lying} lying, {leaves.Length - lying} falling");
            var front = UnityEngine.Object.FindObjectsOfType<IsoItem>().OrderBy(i => i.SetDepth).Take(3);
            Console.WriteLine("  front-most: " + string.Join(", ", front.Select(i => $"{i.gameObject.name} at depth {i.SetDepth:0.00}")));
        }
    }
}

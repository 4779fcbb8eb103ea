/*
 * Checks the garden game's animation, depth sorting, leaves and player input by building small
 * scenes, stepping them with Engine.RunFrame or RunSeconds, and asserting on positions, mesh data
 * and input readings. SceneTest clears the shared engine state before every test, so each test
 * builds its camera, ground and objects from nothing through the GardenScene helpers. Gamepad and
 * keyboard input is fed by writing XCI buttons and axes or Input.Keys, and results such as motor
 * strengths are read back from the same static stores. Tests run one at a time because all of this
 * state is shared.
 */
using System;
using System.Linq;
using System.Reflection;
using PlayerInput;
using UnityEngine;
using XboxCtrlrInput;
using Xunit;
using static GardenScene;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The engine stand-in is static: every test starts from an empty scene.</summary>
public abstract class SceneTest
{
    /// <summary>
    /// Engine.Clear also raises Cleared, which XCI handles by emptying its stick readings and motor
    /// strengths, so no test sees another's pad values.
    /// </summary>
    protected SceneTest() { Engine.Clear(); }

    /// <summary>
    /// Compares x and y to three decimal places, so a Vector3 passed here has its z ignored.
    /// </summary>
    protected static void Near(Vector2 expected, Vector2 actual)
    {
        Assert.Equal(expected.x, actual.x, 3);
        Assert.Equal(expected.y, actual.y, 3);
    }

    protected static T[] All<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectsOfType<T>(); }
}

/// <summary>
/// Covers how a sprite sheet cell is cut onto a mesh and how items are ordered in depth as seen
/// from the camera.
/// </summary>
public class AnimationAndDepthTests : SceneTest
{
    [Fact]
    public void AnimationCutsTheCellOfDirAndFrameFromTheSheet()
    {
        AddCamera();
        var anim = AddPlayer("Player", null).GetComponent<AnimationHandler>();
        // One frame is run before reading the mesh, since the asserts expect it to be built by
        // then.
        Engine.RunFrame(FrameTime);
        Mesh mesh = anim.Target.GetComponent<MeshFilter>().sharedMesh;
        // The default quad runs from (-3.2, -0.4) to (3.2, 6.0), and its cell spans u 0 to 0.25
        // and v 2/3 to 1.
        Near(new Vector2(3.2f, 6.0f), mesh.vertices[0]);
        Near(new Vector2(-3.2f, -0.4f), mesh.vertices[2]);
        Near(new Vector2(0.25f, 1), mesh.uv[0]);
        Near(new Vector2(0, 2 / 3f), mesh.uv[2]);

        anim.SetDir(AnimationHandler.Direction.UpLeft);
        anim.SetFrame(1);
        // UpLeft with frame 1 moves the cell to u 0.5 to 0.75 and v 1/3 to 2/3, and the mesh is
        // updated at once with no frame run.
        Near(new Vector2(0.75f, 2 / 3f), mesh.uv[0]);
        Near(new Vector2(0.5f, 1 / 3f), mesh.uv[2]);

        Material material = anim.Target.GetComponent<MeshRenderer>().material;
        Assert.Same(anim.Animations[0].Sheet, material.GetTexture("_MainTex"));
        // Switching to the second animation changes the texture and widens the quad to x 9.6, and
        // an animation name with no entry throws.
        anim.SetState("Rake", AnimationHandler.Direction.UpLeft, 1);
        Assert.Same(anim.Animations[1].Sheet, material.GetTexture("_MainTex"));
        Near(new Vector2(9.6f, 6.0f), mesh.vertices[0]);
        Assert.Throws<InvalidOperationException>(() => anim.SetState("Dig", AnimationHandler.Direction.UpLeft, 1));
    }

    [Fact]
    public void SpriteBetweenAnotherAndTheCameraIsDrawnInFrontAtItsPlaceOnScreen()
    {
        Camera camera = AddCamera();
        IsoItem far = AddItem("Far", "leaf", null, Vector3.zero, new Vector3(1, 1, 1));
        far.IsoPerspective = true;
        IsoItem near = AddItem("Near", "leaf", null, Vector3.zero, new Vector3(1, 1, 1));
        // Puts the near item three units toward the camera, nudged 0.2 sideways so the two sprites
        // do not share one spot on screen.
        near.transform.position = camera.transform.forward * -3 + new Vector3(0.2f, 0, 0);
        Engine.RunFrame(FrameTime);

        // The item nearer the camera gets depth 10 and the one behind it 10.01.
        Assert.Equal(10, near.SetDepth, 4);
        Assert.Equal(10.01, far.SetDepth, 4);
        Assert.Same(GameObject.Find("IsoWorld").transform, far.LinkedImage.transform.parent);
        Assert.Equal(Quaternion.identity, far.LinkedImage.transform.localRotation);
        Assert.Equal(0.5f, far.IsoRadius);
        foreach (IsoItem item in new[] { near, far })
        {
            Vector3 image = camera.WorldToViewportPoint(item.LinkedImage.transform.position);
            // The image stays at its item's place on screen, and its viewport z equals the depth
            // it was given.
            Near(camera.WorldToViewportPoint(item.transform.position), image);
            Assert.Equal(item.SetDepth, image.z, 4);
        }

        // Added twice, it is still taken out once when its object is destroyed.
        UnityEngine.Object.FindObjectOfType<IsoHandler>().AddIsoItem(far);
        UnityEngine.Object.Destroy(far.gameObject);
        // SetDepth is zeroed by hand so that, once the frame runs, a value still at 0 shows the
        // destroyed item was no longer placed.
        far.SetDepth = 0;
        Engine.RunFrame(FrameTime);
        Assert.Equal(0, far.SetDepth);
        Assert.Equal(10, near.SetDepth, 4);
    }

    [Fact]
    public void ObjectsChainByViewDepth()
    {
        Camera camera = AddCamera();
        IsoItem back = AddItem("Back", "iso_piece", null, Vector3.zero, new Vector3(1, 1, 1));
        IsoItem front = AddItem("Front", "iso_piece", null, Vector3.zero, new Vector3(1, 1, 1));
        back.IsoType = front.IsoType = IsoItem.IsoTypes.Object;
        // The front object sits five units toward the camera, so it gets depth 10 and the one
        // behind gets 0.01 more.
        front.transform.position = camera.transform.forward * -5;
        Engine.RunFrame(FrameTime);
        Assert.Equal(10, front.SetDepth, 4);
        Assert.Equal(10.01, back.SetDepth, 4);
    }
}

/// <summary>
/// Covers scattering, dropping, falling and removing leaves, each built from the same templates.
/// </summary>
public class LeafTests : SceneTest
{
    [Fact]
    public void GeneratorScattersLeavesOnFlatGround()
    {
        AddCamera();
        var generator = AddGround(40).AddComponent<LeafGenerator>();
        generator.Leafs = new[] { AddLeaf(AddTemplates()) };
        generator.Num = 20;
        Engine.RunFrame(FrameTime);

        LeafHandler[] leaves = All<LeafHandler>();
        Assert.Equal(20, leaves.Length);
        foreach (LeafHandler leaf in leaves)
        {
            Vector3 p = leaf.transform.position;
            // 36 is 6 squared, so every leaf must land within six units of the generator across
            // the ground, ignoring height.
            Assert.InRange(p.x * p.x + p.z * p.z, 0, 36);
            // Leaves are expected to lie on the flat ground at a height of about 0.03, give or
            // take 0.005.
            Assert.Equal(0.03f, p.y, 0.005f);
            Assert.InRange(leaf.transform.localScale.x, 0.9f, 1.3f);
        }
    }

    [Fact]
    public void GeneratorWithoutGroundGivesUpAfterItsTries()
    {
        AddCamera();
        // This generator has no ground under it, and the test expects it to spawn no leaves at
        // all.
        var generator = new GameObject("Generator").AddComponent<LeafGenerator>();
        generator.Leafs = new[] { AddLeaf(AddTemplates()) };
        Engine.RunFrame(FrameTime);
        Assert.Empty(All<LeafHandler>());
    }

    [Fact]
    public void SpawnerDropsRateLeavesASecondWithinItsRadius()
    {
        AddCamera();
        var spawner = new GameObject("Spawner").AddComponent<LeafSpawner>();
        spawner.transform.position = new Vector3(10, 20, 0);
        spawner.Leafs = new[] { AddLeaf(AddTemplates()) };
        // Running 1.1 seconds gives five leaves, each within 3.1 units of the spawner across the
        // ground and scaled from 0.9 to 1.3.
        RunSeconds(1.1f);

        LeafHandler[] leaves = All<LeafHandler>();
        Assert.Equal(5, leaves.Length);
        foreach (LeafHandler leaf in leaves)
        {
            Vector3 offset = leaf.transform.position - spawner.transform.position;
            Assert.InRange(offset.x * offset.x + offset.z * offset.z, 0, 3.1f * 3.1f);
            Assert.InRange(leaf.transform.localScale.x, 0.9f, 1.3f);
        }
    }

    [Fact]
    public void FlatLeafFallsSlowerThanAPlainBodyAndRestsOnTheGround()
    {
        AddCamera();
        AddGround(40);
        LeafPhysics leaf = UnityEngine.Object.Instantiate(AddLeaf(AddTemplates()));
        leaf.transform.position = new Vector3(0, 3, 0);
        var stone = new GameObject("Stone").AddComponent<Rigidbody>();
        stone.transform.position = new Vector3(5, 3, 0);
        FieldInfo plusX = typeof(LeafPhysics).GetField("PlusX", BindingFlags.NonPublic | BindingFlags.Instance);
        // Reads the private PlusX field and then its Current property by reflection, to check that
        // the lift on the leaf changes over time.
        Func<object> lift = () => plusX.FieldType.GetProperty("Current").GetValue(plusX.GetValue(leaf));
        Engine.RunFrame(FrameTime);
        object firstLift = lift();
        RunSeconds(0.5f);
        // After half a second the leaf is more than 0.5 higher than a plain Rigidbody dropped from
        // the same height.
        Assert.True(leaf.transform.position.y > stone.transform.position.y + 0.5f);
        Assert.NotEqual(firstLift, lift());

        RunSeconds(8);
        Vector3 rest = leaf.transform.position;
        // After eight more seconds the leaf has come down to the ground, and another half second
        // must leave its velocity zero and its position unchanged.
        Assert.Equal(0, rest.y, 3);
        RunSeconds(0.5f);
        Assert.Equal(Vector3.zero, leaf.GetComponent<Rigidbody>().velocity);
        Assert.Equal(rest, leaf.transform.position);
    }

    [Fact]
    public void LeafBelowMinusFiveIsDestroyed()
    {
        AddCamera();
        LeafPhysics leaf = UnityEngine.Object.Instantiate(AddLeaf(AddTemplates()));
        // Starting at -4.9, one second of falling takes the leaf below -5, after which its
        // LeafPhysics, LeafHandler and Rigidbody must all be gone.
        leaf.transform.position = new Vector3(0, -4.9f, 0);
        RunSeconds(1);
        Assert.Null(leaf.gameObject.GetComponent<LeafPhysics>());
        Assert.Empty(All<LeafHandler>());
        Assert.Empty(All<Rigidbody>());
    }
}

/// <summary>
/// Covers moving the player with a stick, letting more players join with Start, and reading gamepad
/// and keyboard sources.
/// </summary>
public class PlayerTests : SceneTest
{
    static PlayerController PlayerOnGround(Vector3 position)
    {
        AddCamera();
        AddGround(40);
        PlayerController player = AddPlayer("Player", null);
        player.transform.position = position;
        // Binds the first pad to the first potential player, so the Stick helper below drives this
        // player.
        player.SetInput(new XboxControllerInputSource<PlayerController>(XboxController.First), InputManager.PotentialPlayers[0]);
        return player;
    }

    /// <summary>
    /// Writes the first pad's left stick, which the source bound in PlayerOnGround reads.
    /// </summary>
    static void Stick(float x, float y)
    {
        XCI.SetAxis(XboxController.First, XboxAxis.LeftStickX, x);
        XCI.SetAxis(XboxController.First, XboxAxis.LeftStickY, y);
    }

    [Fact]
    public void StickMovesThePlayerInStridesAndTurnsIt()
    {
        PlayerController player = PlayerOnGround(Vector3.zero);
        var anim = player.GetComponent<AnimationHandler>();
        Engine.RunFrame(FrameTime);
        Stick(1, 0);
        // Sixty frames with the stick held right move the player about six units along x, and the
        // walk frame is 1, then 0, then 1 at frames 5, 30 and 55.
        var frames = Enumerable.Range(0, 60).Select(i => { Engine.RunFrame(FrameTime); return anim.Frame; }).ToArray();
        Assert.Equal(6, player.transform.position.x, 1);
        Assert.Equal(0, player.transform.position.z, 3);
        Assert.Equal(AnimationHandler.Direction.UpRight, anim.Dir);
        Assert.Equal(new[] { 1, 0, 1 }, new[] { frames[5], frames[30], frames[55] });

        // A single frame with each stick direction is enough for the facing to change.
        foreach (var (x, y, dir) in new[] { (0, 1, AnimationHandler.Direction.UpLeft), (-1, 0, AnimationHandler.Direction.DownLeft), (0, -1, AnimationHandler.Direction.DownRight) })
        {
            Stick(x, y);
            Engine.RunFrame(FrameTime);
            Assert.Equal(dir, anim.Dir);
        }
    }

    [Fact]
    public void DeadZoneAndAirIgnoreTheStick()
    {
        PlayerController player = PlayerOnGround(new Vector3(0, 3, 0));
        Stick(1, 0);
        RunSeconds(0.5f);
        // While the player is still falling from y 3, holding the stick does not move it along x.
        Assert.Equal(0, player.transform.position.x);
        Assert.True(player.transform.position.y < 3);
        RunSeconds(1.5f);
        Assert.Equal(0, player.transform.position.y, 3);
        Assert.True(player.transform.position.x > 1);

        Vector3 stop = player.transform.position;
        // (0.2, 0.2) has a length of about 0.28, which the test expects to fall in the dead zone,
        // so the player stays still and the walk frame stays 0.
        Stick(0.2f, 0.2f);
        RunSeconds(0.5f);
        Assert.Equal(stop, player.transform.position);
        Assert.Equal(0, player.GetComponent<AnimationHandler>().Frame);
    }

    [Fact]
    public void StartOnAnotherPadJoinsTheNextPlayerOnce()
    {
        InputManager input = Build();
        int added = 0;
        input.OnPlayerAdded += () => added++;
        Engine.RunFrame(FrameTime);
        for (int press = 0; press < 2; press++)
        {
            // Start on the second pad is pressed and released twice, with a frame after each
            // change so both the press and the release are seen.
            XCI.Buttons.Set((XboxController.Second, XboxButton.Start), true);
            Engine.RunFrame(FrameTime);
            XCI.Buttons.Set((XboxController.Second, XboxButton.Start), false);
            Engine.RunFrame(FrameTime);
        }

        PlayerController[] players = input.ActivePlayers.ToArray();
        // The count reaches only 2 with two active players, so the second press does not add a
        // third player, and the IDs are 1 and 2.
        Assert.Equal(2, added);
        Assert.Equal(2, players.Length);
        Assert.Same(UnityEngine.Object.FindObjectOfType<PlayerController>(), players[0]);
        Assert.NotSame(input.PlayerPrefab, players[1]);
        FieldInfo info = typeof(PlayerController).GetField("playerInfo", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.Equal(new[] { 1, 2 }, players.Select(p => ((InputManager.PlayerInfo)info.GetValue(p)).ID));
    }

    [Fact]
    public void GamepadSourceReadsItsOwnPadAndVibrates()
    {
        var source = new XboxControllerInputSource<PlayerController>(XboxController.Third);
        XCI.Buttons.Set((XboxController.Third, XboxButton.A), true);
        XCI.Buttons.Set((XboxController.Second, XboxButton.B), true);
        XCI.SetAxis(XboxController.Third, XboxAxis.LeftStickX, 0.5f);
        XCI.SetAxis(XboxController.Third, XboxAxis.RightStickY, -1);
        // The reading on the fourth pad must not show up in the third pad's source.
        XCI.SetAxis(XboxController.Fourth, XboxAxis.LeftStickY, 1);
        Assert.True(source.ButtonPressedThisFrame(InputSource<PlayerController>.InputButton.MenuSelect));
        Assert.False(source.ButtonDown(InputSource<PlayerController>.InputButton.MenuCancel));
        // Readings follow the order of the InputAxis values; the left stick's 0.5 shows up at
        // positions 0 and 2, and the right stick's -1 comes last.
        Assert.Equal(new[] { 0.5f, 0, 0.5f, 0, 0, -1 }, Enum.GetValues<InputSource<PlayerController>.InputAxis>().Select(source.Axis));

        Engine.RunFrame(FrameTime);
        // After a frame, letting go of A counts as released this frame and no longer as pressed.
        XCI.Buttons.Set((XboxController.Third, XboxButton.A), false);
        Assert.False(source.ButtonPressedThisFrame(InputSource<PlayerController>.InputButton.MenuSelect));
        Assert.True(source.ButtonReleasedThisFrame(InputSource<PlayerController>.InputButton.MenuSelect));

        AddCamera();
        source.SetTarget(AddPlayer("Player", null));
        // The motors take 0.3 and 0.8 at once; they still hold at 0.45 seconds and are 0 by 0.55
        // seconds, so the first argument behaves as a half-second length.
        source.Vibrate(0.5f, 0.3f, 0.8f);
        Assert.Equal((0.3f, 0.8f), XCI.Vibration(XboxController.Third));
        RunSeconds(0.45f);
        Assert.Equal((0.3f, 0.8f), XCI.Vibration(XboxController.Third));
        RunSeconds(0.1f);
        Assert.Equal((0f, 0f), XCI.Vibration(XboxController.Third));
    }

    [Fact]
    public void KeyboardSourceReadsKeys()
    {
        var source = new KeyboardMouseInputSource<PlayerController>();
        foreach (KeyCode key in new[] { KeyCode.W, KeyCode.D, KeyCode.UpArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.Return })
            Input.Keys.Set(key, true);
        // With W, D and the up, left and right arrows all held, the axes read 1, 1, 0, 1, 0, 0, so
        // opposite arrows held together cancel out.
        Assert.Equal(new[] { 1f, 1, 0, 1, 0, 0 }, Enum.GetValues<InputSource<PlayerController>.InputAxis>().Select(source.Axis));
        Input.Keys.Set(KeyCode.A, true);
        // Holding A together with D cancels out to 0 on MoveX.
        Assert.Equal(0, source.Axis(InputSource<PlayerController>.InputAxis.MoveX));

        var select = InputSource<PlayerController>.InputButton.MenuSelect;
        Assert.True(source.ButtonPressedThisFrame(select));
        Assert.False(source.ButtonDown(InputSource<PlayerController>.InputButton.MenuCancel));
        Engine.RunFrame(FrameTime);
        // One frame later the Return key counts as held but no longer as pressed this frame, and
        // letting go of it counts as released.
        Assert.False(source.ButtonPressedThisFrame(select));
        Assert.True(source.ButtonDown(select));
        Input.Keys.Set(KeyCode.Return, false);
        Assert.True(source.ButtonReleasedThisFrame(select));

        // The mouse 100 pixels right of the hero on screen aims straight right.
        Camera camera = AddCamera();
        PlayerController hero = AddPlayer("Player", null);
        source.SetTarget(hero);
        Vector3 screen = camera.WorldToScreenPoint(hero.transform.position);
        Input.mousePosition = new Vector3(screen.x + 100, screen.y, 0);
        // Calls the private GetHeroToMouseVector by reflection; a 100-pixel offset comes back as
        // length 1, so the aim vector is a unit direction.
        var aim = (Vector3)source.GetType().GetMethod("GetHeroToMouseVector", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(source, null);
        Assert.Equal(new[] { 1f, 0, 0 }, new[] { aim.x, aim.y, aim.z });
    }
}

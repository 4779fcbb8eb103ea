/*
 * Moves a CharacterController from its assigned input and drives the AnimationHandler's facing and
 * two-frame run cycle. Stick input is read only while grounded, and gravity builds in velY every
 * frame. No horizontal movement happens until InputManager calls SetInput.
 */
using UnityEngine;
using PlayerInput;

[SelectionBase]
public class PlayerController : MonoBehaviour
{
    CharacterController charC;

    AnimationHandler anim;

    public float Speed = 5;
    float velY = 0;
    public float Gravity = 7;
    public float RunCycleTime = 0.8f;
    public float RunFrameTime = 0.3f;
    public float RunFrameSpeedBoost = 1.4f;

    float runCycle = 0;

    InputSource<PlayerController> input;
    InputManager.PlayerInfo playerInfo;

    // Start is called before the first frame update
    void Start()
    {
        charC = GetComponent<CharacterController>();
        anim = GetComponent<AnimationHandler>();
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 move = new Vector3();

        // Airborne or with no input, horizontal move stays zero and only gravity applies.
        if (input != null && charC.isGrounded)
        {
            // Update velocity
            move.x = input.Axis(InputSource<PlayerController>.InputAxis.MoveX);
            move.z = input.Axis(InputSource<PlayerController>.InputAxis.MoveY);

            // Stick deflection under 0.3 counts as no input; anything above it becomes full speed
            // after Normalize.
            if (move.magnitude > 0.3f)
            {
                move.Normalize();
                float speed = Speed;
                if (runCycle < RunFrameTime)
                {
                    speed *= RunFrameSpeedBoost;
                }
                move *= speed;


                // Atan2 returns -π to π; negative angles are shifted into 0 to 2π, and each
                // quarter picks a facing: move (-1,0,1) gives 3π/4, which is UpLeft.
                float angle = Mathf.Atan2(move.z, move.x);
                if (angle < 0)
                    angle += 360 * Mathf.Deg2Rad;

                if (angle < Mathf.PI / 2)
                {
                    anim.SetDir(AnimationHandler.Direction.UpRight);
                }
                if (angle < Mathf.PI && angle >= Mathf.PI / 2)
                {
                    anim.SetDir(AnimationHandler.Direction.UpLeft);
                }
                if (angle < 3 * Mathf.PI / 2 && angle >= Mathf.PI)
                {
                    anim.SetDir(AnimationHandler.Direction.DownLeft);
                }
                if (angle >= 3 * Mathf.PI / 2)
                {
                    anim.SetDir(AnimationHandler.Direction.DownRight);
                }

                runCycle += Time.deltaTime;
                // Wraps runCycle into [0, RunCycleTime); with the defaults, frame 1 with the speed
                // boost lasts 0.3 s, then frame 0 for 0.5 s.
                while(runCycle >= RunCycleTime)
                {
                    runCycle -= RunCycleTime;
                }
                int frame = runCycle < RunFrameTime ? 1 : 0;
                anim.SetFrame(frame);
            }
            else
            {
                move.x = 0;
                move.z = 0;
                anim.SetFrame(0);
                runCycle = 0;
            }

        }
        // Gravity builds up every frame, and landing resets it to 0; it is added before the move,
        // so every move on the ground presses down and keeps it grounded.
        velY -= Gravity * Time.deltaTime;
        move.y = velY;

        // Move and collide
        gameObject.layer = LayerMask.NameToLayer("player_controller_no_collide");
        // The layer is swapped only around Move, so the move collides under
        // player_controller_no_collide's settings, while the rest of the frame, including
        // IsoHandler's raycasts, sees the player_controller layer.
        charC.Move(move * Time.deltaTime);
        gameObject.layer = LayerMask.NameToLayer("player_controller");

        if(charC.isGrounded)
        {
            velY = 0;
        }
    }

    /// <summary>
    /// Called by InputManager.RegisterControllerToPlayer when a controller is bound to this player.
    /// </summary>
    public void SetInput(InputSource<PlayerController> newPlayerInput, InputManager.PlayerInfo playerInfo)
    {
        input = newPlayerInput;
        this.playerInfo = playerInfo;
    }
}

/*
 * Maps Xbox controllers, read through the XboxCtrlrInput library, to PlayerControllers. Start
 * binds the first controller to the scene's existing PlayerController as player 1. After that,
 * pressing Start on an unbound controller spawns PlayerPrefab and binds it to the first free
 * PlayerInfo, up to four players. InputSource is the abstract per-device input a player reads axes
 * from; it holds the target it drives and runs vibration timeouts on that target's coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PlayerInput
{
    public class InputManager : MonoBehaviour {
        public PlayerController PlayerPrefab;

        public struct PlayerInfo {
            public int ID;
        }

        /// <summary>
        /// Slots are handed out in list order; PlayerInfo is a struct, so usedPlayers compares
        /// slots by ID value.
        /// </summary>
        public static readonly List<PlayerInfo> PotentialPlayers = new List<PlayerInfo>() {
            new PlayerInfo{
                ID = 1
            },
            new PlayerInfo{
                ID = 2
            },
            new PlayerInfo{
                ID = 3
            },
            new PlayerInfo{
                ID = 4
            },
        };
        /// <summary>
        /// A controller counts as bound exactly when it is a key here.
        /// </summary>
        Dictionary<XboxCtrlrInput.XboxController, InputSource<PlayerController>> controllersToInput = new Dictionary<XboxCtrlrInput.XboxController, InputSource<PlayerController>>();
        HashSet<PlayerInfo> usedPlayers = new HashSet<PlayerInfo>();

        public enum UICorner
        {
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight
        }


        // Start is called before the first frame update
        void Start() {
            // Connect player 0
            RegisterControllerToPlayer(XboxCtrlrInput.XboxController.First, FindObjectOfType<PlayerController>(), PotentialPlayers[0]);
    }

        public Action OnPlayerAdded;

        /// <summary>
        /// Evaluated lazily each time it is enumerated, yielding each bound source's target.
        /// </summary>
        public IEnumerable<PlayerController> ActivePlayers { get { return controllersToInput.Values.Select(source => source.Target); } }

        void Update() {
            foreach (var controller in new XboxCtrlrInput.XboxController[] {
            XboxCtrlrInput.XboxController.First,
            XboxCtrlrInput.XboxController.Second,
            XboxCtrlrInput.XboxController.Third,
            XboxCtrlrInput.XboxController.Fourth}) {

                if (XboxCtrlrInput.XCI.GetButtonDown(XboxCtrlrInput.XboxButton.Start, controller) && !controllersToInput.ContainsKey(controller)) {
                    PlayerInfo? newPlayerInfo = null;
                    foreach (var playerInfo in PotentialPlayers) {
                        if (!usedPlayers.Contains(playerInfo)) {
                            newPlayerInfo = playerInfo;
                            break;
                        }
                    }

                    // When all four slots are taken, the press is ignored.
                    if (newPlayerInfo != null) {
                        PlayerController newPlayer = GameObject.Instantiate(PlayerPrefab).GetComponentInChildren<PlayerController>();
                        RegisterControllerToPlayer(controller, newPlayer, newPlayerInfo.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if this controller is already bound; Update
        /// checks for that before calling here.
        /// </summary>
        public void RegisterControllerToPlayer(XboxCtrlrInput.XboxController controller, PlayerController p, PlayerInfo newPlayerInfo) {
            var source = new XboxControllerInputSource<PlayerController>(controller);
            p.SetInput(source, newPlayerInfo);
            source.SetTarget(p);
            controllersToInput.Add(controller, source);
            usedPlayers.Add(newPlayerInfo);

            if (OnPlayerAdded != null) {
                OnPlayerAdded();
            }
        }

        void ResolutionChanged(int width, int height) {
            foreach (var player in controllersToInput.Values.Select(input => input.Target)) {
            }
        }
    }

    public abstract class InputSource<TTarget> where TTarget : MonoBehaviour {
        public enum InputButton {
            MenuSelect,
            MenuCancel,
        }

        public enum InputAxis {
            MoveX,
            MoveY,
            MenuX,
            MenuY,
            RakeX,
            RakeY,
        }

        /// <summary>
        /// Vibration stops after time seconds by a coroutine on the target, so SetTarget must be
        /// called first; each call schedules its own stop.
        /// </summary>
        public void Vibrate(float time, float left, float right) {
            VibrateInternal(left, right);
            target.StartCoroutine(StopVibrating(time));
        }

        IEnumerator StopVibrating(float time) {
            yield return new WaitForSeconds(time);
            VibrateInternal(0, 0);
        }

        /// <summary>
        /// Does nothing here; a device source overrides it to drive the motors.
        /// </summary>
        protected virtual void VibrateInternal(float left, float right) {
        }

        public abstract bool ButtonPressedThisFrame(InputButton button);
        public abstract bool ButtonReleasedThisFrame(InputButton button);
        public abstract bool ButtonDown(InputButton button);

        public abstract float Axis(InputAxis axis);

        TTarget target;
        public TTarget Target { get { return target; } }

        public void SetTarget(TTarget target) {
            // TargetUpdated runs only when the target actually changes.
            if (this.target != target) {
                this.target = target;
                TargetUpdated(target);
            }
        }

        protected virtual void TargetUpdated(TTarget target) {
        }
    }
}

/*
 * Polls the gamepad of each registered player once per update and turns the raw buttons and
 * thumbsticks into per-player, per-game-action flags, following the bindings in GamePadMap. Create
 * replaces any existing instance. It registers the new one as a game component and as the
 * IControllerManager service, subscribes to gamer sign-in and sign-out, and then calls Init, which
 * sizes the flag arrays. Each Update clears the flags of every active player, sets the ones whose
 * binding condition and repeat timing are met, and saves the polled state for edge detection on
 * the next update. The query methods only read what the last Update computed, so their answers
 * hold for one frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using SystemLib;

namespace ControllerLib
{
    public sealed class ControllerManager : GameComponent, IControllerManager
    {
        /// <summary>
        /// Every per-player array has this many slots and is indexed by casting PlayerIndex to int
        /// (0 to 3).
        /// </summary>
        private const int mMaxPlayers = 4;


        #region Private Structures

        /// <summary>
        /// One entry per player and game action: whether it fired this update, and the game time of
        /// its last firing, which drives repeat timing.
        /// </summary>
        private struct ButtonTriggerState
        {
            public bool Triggered;
            public double LastTriggeredSecond;
        }

        /// <summary>
        /// Per-player stick state: the position sampled this update (zero when the stick was not
        /// sampled), the last time any direction fired, and one flag per game action.
        /// </summary>
        private struct AnalogTriggerValue
        {
            public Vector2 Value;
            public double LastTriggeredSecond;
            public bool[] TriggerStates;
        }

        #endregion Private Structures



        #region Custom Variables

        /// <summary>
        /// Indexed as [player, game action]; allocated in Init.
        /// </summary>
        private ButtonTriggerState[,] ButtonTriggerStates;
        private AnalogTriggerValue[] AnalogLeftValues;
        private AnalogTriggerValue[] AnalogRightValues;

        /// <summary>
        /// Must be assigned before Update handles a connected active pad, because its three arrays
        /// are read directly each frame.
        /// </summary>
        public GamePadMap GamePadMap;

        #endregion Custom Variables


        #region Singleton Members

        static ControllerManager instance;
        public static ControllerManager Instance
        {
            get
            {
                return instance;
            }
        }

        private int gameActionCount;

        /// <summary>
        /// Clean runs first so that only one instance stays subscribed to sign-in events and
        /// registered as a component and service.
        /// </summary>
        public static void Create(Game game, int gameaction_count)
        {
            Clean();
            instance = new ControllerManager(game);
            instance.Init(gameaction_count);
        }

        /// <summary>
        /// With no instance, this only sets the field to null.
        /// </summary>
        public static void Clean()
        {
            if (instance != null)
            {
                SignedInGamer.SignedIn -= instance.PlayerSignIn;
                SignedInGamer.SignedOut -= instance.PlayerSignOut;
                instance.Game.Components.Remove(instance);
                instance.Game.Services.RemoveService(typeof(IControllerManager));
            }
            instance = null;
        }

        #endregion Singleton Members

        /// <summary>
        /// The previous polled state per slot, which separates a fresh press from a held button;
        /// RegisterController seeds it so a button already held at registration is not taken as a
        /// new press.
        /// </summary>
        public GamePadState[] mLastGamePadState = new GamePadState[mMaxPlayers];

        public List<PlayerIndex> ActivePlayerIndices = new List<PlayerIndex>(mMaxPlayers);

        public GamePadDeadZone GamePadDeadZone = GamePadDeadZone.Circular;

        private ControllerManager(Game game)
            : base(game)
        {
            UpdateOrder = ComponentUpdateOrder.Controller;

            game.Components.Add(this);
            game.Services.AddService(typeof(IControllerManager), this);

            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(PlayerSignIn);
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(PlayerSignOut);
        }

        /// <summary>
        /// Arrays are sized by the action count, so every GameAction in the map must be less than
        /// this value or indexing throws. Calling Init again discards all flags and timestamps.
        /// </summary>
        public void Init(int gameaction_count)
        {
            gameActionCount = gameaction_count;

            ButtonTriggerStates = new ButtonTriggerState[mMaxPlayers, gameaction_count];

            AnalogLeftValues = new AnalogTriggerValue[mMaxPlayers];
            for (int i = 0; i < mMaxPlayers; ++i)
            {
                AnalogLeftValues[i].TriggerStates = new bool[gameaction_count];
            }

            AnalogRightValues = new AnalogTriggerValue[mMaxPlayers];
            for (int i = 0; i < mMaxPlayers; ++i)
            {
                AnalogRightValues[i].TriggerStates = new bool[gameaction_count];
            }
        }

        public void PlayerSignIn(object sender, SignedInEventArgs e)
        {

        }

        /// <summary>
        /// Input stops for the slot as soon as the gamer signs out; signing in does not register
        /// it, which is left to RegisterController.
        /// </summary>
        public void PlayerSignOut(object sender, SignedOutEventArgs e)
        {
            // Deregister Sign Out Players
            DeregisterController(e.Gamer.PlayerIndex);
        }

        /// <summary>
        /// Returns false if the index is already active, leaving its saved state unchanged.
        /// </summary>
        public bool RegisterController(PlayerIndex player_index)
        {
            bool success = false;
            if (!ActivePlayerIndices.Contains(player_index))
            {
                success = true;
                ActivePlayerIndices.Add(player_index);

                mLastGamePadState[(int)player_index] = GamePad.GetState(player_index, GamePadDeadZone);
            }

            return success;
        }

        /// <summary>
        /// Clears the flags at once so queries return false before the next update; stick positions
        /// and timestamps are left as they are.
        /// </summary>
        public bool DeregisterController(PlayerIndex player_index)
        {
            bool success = false;
            if (ActivePlayerIndices.Contains(player_index))
            {
                success = true;
                ActivePlayerIndices.Remove(player_index);

                for (int j = 0; j < gameActionCount; ++j)
                {
                    ButtonTriggerStates[(int)player_index, j].Triggered = false;
                    AnalogLeftValues[(int)player_index].TriggerStates[j] = false;
                    AnalogRightValues[(int)player_index].TriggerStates[j] = false;
                }
            }

            return success;
        }

        public override void Update(GameTime game_time)
        {
            // Total game seconds are the clock every RepeatInterval is measured against.
            double total_game_sec = game_time.TotalGameTime.TotalSeconds;

            ProcessGamePads(total_game_sec);
        }

        /// <summary>
        /// Reads without a dead zone because only IsConnected is used; returns true at the first
        /// unplugged pad and false when no player is registered.
        /// </summary>
        public bool IsAnyActiveControllerDisconnected()
        {
            // Check Disconnected
            for (int i = 0; i < ActivePlayerIndices.Count; ++i)
            {
                PlayerIndex index = ActivePlayerIndices[i];

                GamePadState state = GamePad.GetState(index);

                if (!state.IsConnected)
                {
                    return true;
                }
            }

            return false;
        }

        #region Custom Methods

        /// <summary>
        /// The same three-step pass runs for each active player: clear the flags, evaluate the
        /// bindings if the pad is connected, then store the state.
        /// </summary>
        void ProcessGamePads(double total_game_sec)
        {
            for (int i = 0; i < ActivePlayerIndices.Count; ++i)
            {
                PlayerIndex index = ActivePlayerIndices[i];
                int pidx = (int)index;

                GamePadState state = GamePad.GetState(index, GamePadDeadZone);


                // Reset every frame so that each flag is true only for the update in which it
                // fired.
                AnalogLeftValues[pidx].Value = Vector2.Zero;
                AnalogRightValues[pidx].Value = Vector2.Zero;

                for (int j = 0; j < gameActionCount; ++j)
                {
                    ButtonTriggerStates[pidx, j].Triggered = false;
                    AnalogLeftValues[pidx].TriggerStates[j] = false;
                    AnalogRightValues[pidx].TriggerStates[j] = false;
                }



                // A disconnected pad leaves all of its flags false for this frame.
                if (state.IsConnected)
                {
                    #region Handle Buttons

                    for (int m = 0; m < GamePadMap.Buttons.Length; ++m)
                    {
                        GamePadMapButton gp_button = GamePadMap.Buttons[m];
                        Buttons hw_input = gp_button.HardwareInput;

                        // A Pressed trigger fires while the button is down, and a Released trigger
                        // fires while it is up.
                        bool trigger_isdown = gp_button.Trigger == ButtonState.Pressed;

                        bool trigger = trigger_isdown ?
                            state.IsButtonDown(hw_input)
                            : state.IsButtonUp(hw_input);


                        if (trigger)
                        {
                            bool last_trigger = trigger_isdown ?
                                mLastGamePadState[pidx].IsButtonDown(hw_input)
                                : mLastGamePadState[pidx].IsButtonUp(hw_input);

                            // Fires on the first frame the condition holds, or again while it
                            // holds once RepeatInterval seconds have passed since the last firing.
                            // Example: with an interval of 0.5 and a firing at 10.0, a held button
                            // does not fire at 10.2 but fires again at 10.5. Buttons mapped to the
                            // same action share one timestamp.
                            if (!last_trigger ||
                                gp_button.RepeatInterval <= (total_game_sec - ButtonTriggerStates[pidx, gp_button.GameAction].LastTriggeredSecond))
                            {
                                ButtonTriggerStates[pidx, gp_button.GameAction].LastTriggeredSecond = total_game_sec;
                                ButtonTriggerStates[pidx, gp_button.GameAction].Triggered = true;
                            }
                        }
                    }
                    #endregion Handle Buttons


                    #region Handle Analogs

                    // Left Analog
                    if (GamePadMap.AnalogLeft.Length > 0 && GamePadMap.AnalogLeft[0].RepeatInterval <= (total_game_sec - AnalogLeftValues[pidx].LastTriggeredSecond))
                    {
                        // The gate above uses only the first entry's RepeatInterval for the whole
                        // stick. Example: with 0.25 and a sample at 3.0, the next sample is the
                        // first frame at or after 3.25, and Value stays zero until then.
                        Vector2 lpos = state.ThumbSticks.Left;
                        AnalogLeftValues[pidx].Value = lpos;

                        for (int m = 0; m < GamePadMap.AnalogLeft.Length; ++m)
                        {
                            GamePadMapLeftAnalog gp_analog = GamePadMap.AnalogLeft[m];
                            if (gp_analog.Direction != AnalogDirection.No_State_Triggers)
                            {
                                // Sensitivity is a threshold on one axis; with 0.5, Y = 0.7 fires
                                // Up, while Y = -0.3 fires neither Up nor Down.
                                if (gp_analog.Direction == AnalogDirection.Up && lpos.Y > gp_analog.Sensitivity)
                                {
                                    AnalogLeftValues[pidx].TriggerStates[gp_analog.GameAction] = true;
                                    AnalogLeftValues[pidx].LastTriggeredSecond = total_game_sec;
                                }
                                else if (gp_analog.Direction == AnalogDirection.Right && lpos.X > gp_analog.Sensitivity)
                                {
                                    AnalogLeftValues[pidx].TriggerStates[gp_analog.GameAction] = true;
                                    AnalogLeftValues[pidx].LastTriggeredSecond = total_game_sec;
                                }
                                else if (gp_analog.Direction == AnalogDirection.Down && lpos.Y < -gp_analog.Sensitivity)
                                {
                                    AnalogLeftValues[pidx].TriggerStates[gp_analog.GameAction] = true;
                                    AnalogLeftValues[pidx].LastTriggeredSecond = total_game_sec;
                                }
                                else if (gp_analog.Direction == AnalogDirection.Left && lpos.X < -gp_analog.Sensitivity)
                                {
                                    AnalogLeftValues[pidx].TriggerStates[gp_analog.GameAction] = true;
                                    AnalogLeftValues[pidx].LastTriggeredSecond = total_game_sec;
                                }
                            }
                            else
                            {
                                // A position-only entry restarts the timer on each sample, so
                                // Value is produced at most once per interval.
                                AnalogLeftValues[pidx].LastTriggeredSecond = total_game_sec;
                            }
                        }
                    }

                    // Right Analog
                    if (GamePadMap.AnalogRight.Length > 0 && GamePadMap.AnalogRight[0].RepeatInterval <= (total_game_sec - AnalogRightValues[pidx].LastTriggeredSecond))
                    {
                        // Mirrors the left stick, with its own timer and flags.
                        Vector2 pos = state.ThumbSticks.Right;
                        AnalogRightValues[pidx].Value = pos;

                        for (int m = 0; m < GamePadMap.AnalogRight.Length; ++m)
                        {
                            GamePadMapRightAnalog gp_analog = GamePadMap.AnalogRight[m];
                            if (gp_analog.Direction != AnalogDirection.No_State_Triggers)
                            {
                                if (gp_analog.Direction == AnalogDirection.Up && pos.Y > gp_analog.Sensitivity)
                                {
                                    AnalogRightValues[pidx].TriggerStates[gp_analog.GameAction] = true;
                                    AnalogRightValues[pidx].LastTriggeredSecond = total_game_sec;
                                }
                                else if (gp_analog.Direction == AnalogDirection.Right && pos.X > gp_analog.Sensitivity)
                                {
                                    AnalogRightValues[pidx].TriggerStates[gp_analog.GameAction] = true;
                                    AnalogRightValues[pidx].LastTriggeredSecond = total_game_sec;
                                }
                                else if (gp_analog.Direction == AnalogDirection.Down && pos.Y < -gp_analog.Sensitivity)
                                {
                                    AnalogRightValues[pidx].TriggerStates[gp_analog.GameAction] = true;
                                    AnalogRightValues[pidx].LastTriggeredSecond = total_game_sec;
                                }
                                else if (gp_analog.Direction == AnalogDirection.Left && pos.X < -gp_analog.Sensitivity)
                                {
                                    AnalogRightValues[pidx].TriggerStates[gp_analog.GameAction] = true;
                                    AnalogRightValues[pidx].LastTriggeredSecond = total_game_sec;
                                }
                            }
                            else
                            {
                                AnalogRightValues[pidx].LastTriggeredSecond = total_game_sec;
                            }
                        }
                    }
                    #endregion Handle Analogs
                }

                // Saved even while disconnected, so after reconnection the edge detection compares
                // against that state.
                mLastGamePadState[pidx] = state;
            }
        }

        /// <summary>
        /// Zero when the repeat gate skipped sampling in the last update.
        /// </summary>
        public void GetAnalogLeftPos(PlayerIndex player_index, out Vector2 result)
        {
            int pidx = (int)player_index;
            result = AnalogLeftValues[pidx].Value;
        }

        /// <summary>
        /// Indexes directly: the action must be below the Init count.
        /// </summary>
        public bool GetAnalogLeftState(int game_action_enum, PlayerIndex player_index)
        {
            int pidx = (int)player_index;
            return AnalogLeftValues[pidx].TriggerStates[game_action_enum];
        }

        public void GetAnalogRightPos(PlayerIndex player_index, out Vector2 result)
        {
            int pidx = (int)player_index;
            result = AnalogRightValues[pidx].Value;
        }

        public bool GetAnalogRightState(int game_action_enum, PlayerIndex player_index)
        {
            int pidx = (int)player_index;
            return AnalogRightValues[pidx].TriggerStates[game_action_enum];
        }


        /// <summary>
        /// True only during the update in which the binding fired under the edge and repeat rules.
        /// </summary>
        public bool GetAction(int game_action_enum, PlayerIndex player_index)
        {
            int pidx = (int)player_index;
            return ButtonTriggerStates[pidx, game_action_enum].Triggered;
        }
        #endregion Custom Methods
    }
}

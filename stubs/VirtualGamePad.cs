// Stand-in for the Xbox 360 controller on a machine without one: an SDL virtual game controller,
// attached through the SDL2 library MonoGame loads, so that the game keeps reading GamePad only.
// Its buttons, d-pad, sticks and triggers follow the keyboard (see README) and a test's own calls.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Stubs
{
    public sealed class VirtualGamePad : GameComponent
    {
        const string SdlLibrary = "libSDL2-2.0.so.0";
        const int JoystickTypeGameController = 1;

        [DllImport(SdlLibrary)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(SdlLibrary)] static extern IntPtr SDL_JoystickOpen(int device_index);
        [DllImport(SdlLibrary)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(SdlLibrary)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(SdlLibrary)] static extern void SDL_JoystickUpdate();

        // SDL's game controller buttons, in SDL's order
        static readonly Buttons[] SdlButtons =
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton, Buttons.Start,
            Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight
        };

        static readonly Dictionary<Keys, Buttons> KeyButtons = new Dictionary<Keys, Buttons>
        {
            { Keys.Enter, Buttons.A }, { Keys.Escape, Buttons.B }, { Keys.X, Buttons.X }, { Keys.Y, Buttons.Y },
            { Keys.Space, Buttons.Start }, { Keys.Back, Buttons.Back },
            { Keys.Up, Buttons.DPadUp }, { Keys.Down, Buttons.DPadDown }, { Keys.Left, Buttons.DPadLeft }, { Keys.Right, Buttons.DPadRight },
            { Keys.Q, Buttons.LeftShoulder }, { Keys.E, Buttons.RightShoulder },
            { Keys.Z, Buttons.LeftTrigger }, { Keys.C, Buttons.RightTrigger },
        };

        static IntPtr joystick;     // one controller on this machine, whichever game reads it
        readonly HashSet<Buttons> held = new HashSet<Buttons>();
        Vector2 leftStick;

        public VirtualGamePad(Game game)
            : base(game)
        {
            UpdateOrder = int.MinValue;     // before anything reads the pad
            if (joystick != IntPtr.Zero)
                return;
            int index = SDL_JoystickAttachVirtual(JoystickTypeGameController, 6, SdlButtons.Length, 0);
            joystick = index < 0 ? IntPtr.Zero : SDL_JoystickOpen(index);
            if (joystick == IntPtr.Zero)
                throw new InvalidOperationException("SDL could not attach a virtual game controller");
        }

        /// <summary>Holds or releases a button, as a player would.</summary>
        public void SetButton(Buttons button, bool down)
        {
            if (down)
                held.Add(button);
            else
                held.Remove(button);
            Apply(held, leftStick);
        }

        /// <summary>Pushes the left stick (each axis -1..1, up is +Y).</summary>
        public void SetLeftStick(Vector2 position)
        {
            leftStick = position;
            Apply(held, leftStick);
        }

        public override void Update(GameTime gameTime)
        {
            KeyboardState keyboard = Keyboard.GetState();
            HashSet<Buttons> buttons = new HashSet<Buttons>(held);
            foreach (KeyValuePair<Keys, Buttons> key in KeyButtons)
                if (keyboard.IsKeyDown(key.Key))
                    buttons.Add(key.Value);

            Vector2 stick = leftStick;
            if (keyboard.IsKeyDown(Keys.W)) stick.Y = 1;
            if (keyboard.IsKeyDown(Keys.S)) stick.Y = -1;
            if (keyboard.IsKeyDown(Keys.A)) stick.X = -1;
            if (keyboard.IsKeyDown(Keys.D)) stick.X = 1;
            Apply(buttons, stick);
        }

        void Apply(HashSet<Buttons> buttons, Vector2 stick)
        {
            for (int i = 0; i < SdlButtons.Length; ++i)
                SDL_JoystickSetVirtualButton(joystick, i, (byte)(buttons.Contains(SdlButtons[i]) ? 1 : 0));
            SDL_JoystickSetVirtualAxis(joystick, 0, (short)(stick.X * short.MaxValue));
            SDL_JoystickSetVirtualAxis(joystick, 1, (short)(-stick.Y * short.MaxValue));   // SDL's Y points down
            // a trigger's axis runs from released (the axis' minimum) to fully pulled (its maximum)
            SDL_JoystickSetVirtualAxis(joystick, 4, buttons.Contains(Buttons.LeftTrigger) ? short.MaxValue : short.MinValue);
            SDL_JoystickSetVirtualAxis(joystick, 5, buttons.Contains(Buttons.RightTrigger) ? short.MaxValue : short.MinValue);
            SDL_JoystickUpdate();
        }
    }
}

/*
 * Loads eight flame textures once into a single shared instance and hands them out as animation
 * frames. Create must run before Instance is used, since Instance is otherwise null.
 * UpdateAndGetSprite moves to the next frame on every second call, wrapping from the eighth frame
 * back to the first. Every caller shares one frame counter, so each call from any caller moves the
 * animation along.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


using Matchem.Logic;
using RenderLib;
using AssetLib;

#endregion

namespace Matchem.Helper
{
    internal class BlueFlameAnimation
    {
        public static BlueFlameAnimation Instance { get; private set; }
        public static void Create(Game game)
        {
            Instance = new BlueFlameAnimation(game);
        }

        private Game Game;
        /// <summary>
        /// Sized by Sprite.Count, so each enum value except Count indexes one loaded texture,
        /// matched by position with SpriteNames.
        /// </summary>
        private Texture2D[] Sprites = new Texture2D[(int)Sprite.Count];
        internal enum Sprite
        {
            BlueFlame1,
            BlueFlame2,
            BlueFlame3,
            BlueFlame4,
            BlueFlame5,
            BlueFlame6,
            BlueFlame7,
            BlueFlame8,
            Count
        }
        private Sprite CurrentBlueFlameAnim;
        private readonly string[] SpriteNames = new string[]
        {
            "sprites/BlueFlame001", 
            "sprites/BlueFlame002", 
            "sprites/BlueFlame003",
            "sprites/BlueFlame004",
            "sprites/BlueFlame005",
            "sprites/BlueFlame006",
            "sprites/BlueFlame007",
            "sprites/BlueFlame008"
        };


        private BlueFlameAnimation(Game game)
        {
            this.Game = game;

            for (int i = 0; i < (int)Sprite.Count; ++i)
            {
                Sprites[i] = game.Content.Load<Texture2D>(SpriteNames[i]);
            }
        }

        private bool UpdateFlameAnim;
        /// <summary>
        /// From the starting state, successive calls return frames 1, 2, 2, 3, 3, and so on. The
        /// first call only sets the toggle, and each later pair of calls moves the frame once.
        /// </summary>
        public Texture2D UpdateAndGetSprite()
        {
            if (UpdateFlameAnim)
            {
                CurrentBlueFlameAnim++;
                // Wraps after the eighth frame, so Count is never used as an index into Sprites.
                if (CurrentBlueFlameAnim > Sprite.BlueFlame8) CurrentBlueFlameAnim = Sprite.BlueFlame1;
            }
            UpdateFlameAnim = !UpdateFlameAnim;

            return Sprites[(int)CurrentBlueFlameAnim];
        }
    }
}

/*
 * Wraps one particle-effect system chosen by FXType and forwards particle spawning, the activity
 * check, clearing, per-frame updates and drawing to it. The system is built by the three-argument
 * constructor or by CreateFxSystem, and Render queues the system's draw node instead of drawing at
 * once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenderLib.FXSystem
{
    public sealed class FXEmitter
    {
        private FXType  FxType;
        private FXSystem FxSystem;
        
        public FXEmitter()
        {
        }
        
        public FXEmitter(FXType fx_type, ref Effect effect, ref Texture2D texture)
        {
            FxType = fx_type;

            CreateFxSystem(fx_type, ref effect, ref texture);            
        }
        
        public void AddParticles(int num_particles, ref Vector3 position)
        {
            FxSystem.AddParticles(num_particles, ref position);            
        }

        public bool AreParticlesActive()
        {
            return FxSystem.AreParticlesActive();
        }

        public void RemoveAllParticles()
        {
            FxSystem.RemoveAllParticles();
        }

        public void Update(GameTime game_time)
        {
            FxSystem.Update(game_time);
        }

        public void Render()
        {
            FxSystem.SubmitDrawNode();
        }
        
        /// <summary>
        /// Replaces the current system with a new one of the given type, and only Spray receives
        /// the effect and texture. FxType is set by the constructor, not here.
        /// </summary>
        public void CreateFxSystem(FXType fx_type, ref Effect effect, ref Texture2D texture)
        {
            switch (fx_type)
            {
                case FXType.Spray:
                    FxSystem = new FXSpray(ref effect, ref texture);
                    break;

                case FXType.Light:
                    FxSystem = new FXLight();
                    break;

                case FXType.Mesh:
                    FxSystem = new FXMesh();
                    break;

                case FXType.Ring:
                    FxSystem = new FXRing();
                    break;

                case FXType.Streamer:
                    FxSystem = new FXStreamer();
                    break;

                default:                    
                    break;
            }            
        }
    }
}

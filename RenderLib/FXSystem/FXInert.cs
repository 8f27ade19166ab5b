using Microsoft.Xna.Framework;

namespace RenderLib.FXSystem
{
    // FXLight, FXMesh, FXRing and FXStreamer are made by FXEmitter for their FXType, but nothing
    // in the game asks for them: they hold no particles and draw nothing.
    public abstract class FXInertSystem : FXSystem
    {
        /// <summary>
        /// Stores the settings, so FxSettings is set. Every other member does nothing, and
        /// AreParticlesActive always reports false.
        /// </summary>
        public override void InitializeSettings(FXSettings settings) { FxSettings = settings; }
        public override void Update(GameTime game_time) { }
        public override void SubmitDrawNode() { }
        public override void AddParticles(int num_particles, ref Vector3 position) { }
        public override void RemoveAllParticles() { }
        public override bool AreParticlesActive() { return false; }
    }

    public class FXRing : FXInertSystem
    {
    }

    public class FXStreamer : FXInertSystem
    {
    }
}

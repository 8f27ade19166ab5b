/*
 * Abstract base for effect systems: subclasses share one static Random and a settings field, and
 * must implement setup, per-frame update, draw submission, and adding, clearing and checking
 * particles.
 */
using System;
using Microsoft.Xna.Framework;

namespace RenderLib.FXSystem
{
    public abstract class FXSystem
    {
        protected static Random Random = new Random();

        protected FXSettings FxSettings;
        public abstract void InitializeSettings(FXSettings settings);
        public abstract void Update(GameTime game_time);
        public abstract void SubmitDrawNode();
        public abstract void AddParticles(int num_particles, ref Vector3 position);
        public abstract void RemoveAllParticles();
        public abstract bool AreParticlesActive();
    }
}

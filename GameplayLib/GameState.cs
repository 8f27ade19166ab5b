using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace GameplayLib
{
    /// <summary>
    /// Base for states held on the manager's stack. Initialize runs on push, Deinitialize on pop,
    /// and GotFocus whenever the state becomes the top.
    /// </summary>
    public abstract class GameState
    {
        protected IGameStateManager gameStateManager;
        protected GraphicsDeviceManager graphicsDeviceManager;
        protected Game game;

        // should we update state environments underneath us
        public abstract bool ShouldUpdatePrevious
        {
            get;
        }

        // should we draw state environments underneath us
        public abstract bool ShouldDrawPrevious
        {
            get;
        }

        public abstract void Initialize();

        public abstract void Deinitialize();
        
        public abstract void Update(GameTime gameTime);

        public abstract void Draw(GameTime gameTime);

        public GameState(Game game)
        {
            // get the gamestate manager service and hold for convenience
            gameStateManager = (IGameStateManager)game.Services.GetService(
                typeof(IGameStateManager));
            // Looked up under the interface key but cast to the concrete class. Services are read
            // only here, so the manager must be registered before any state is built.
            graphicsDeviceManager = (GraphicsDeviceManager)game.Services.GetService(
                typeof(IGraphicsDeviceManager));
            this.game = game;
        }

        // called when the given state is put on the top of the stack
        public virtual void GotFocus()
        {
        }
    }
}

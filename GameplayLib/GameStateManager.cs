using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SystemLib;
namespace GameplayLib
{
    public sealed class GameStateManager : DrawableGameComponent, IGameStateManager
    {
        /// <summary>
        /// Fixed capacity. Nothing guards the push, so a 17th state goes past the array.
        /// </summary>
        static readonly int STACK_DEPTH = 16;
        GameState[] GameStates = new GameState[STACK_DEPTH];
        int CurrentStackIndex = 0;
        
        // transition load data
        GameState queuedState = null;
        int NumberStatesToPop = 0;

        public GameStateManager(Game game)
            : base(game)
        {
            // Registered before any state exists because the GameState constructor resolves this
            // service.
            game.Services.AddService(typeof(IGameStateManager), this);
            DrawOrder = ComponentDrawOrder.GameState;
            UpdateOrder = ComponentUpdateOrder.GameState;
            game.Components.Add(this);
        }


        // ============ STACK ==================
        public GameState Peek()
        {
            GameState state = null;
            if ( CurrentStackIndex != 0 )
                state = GameStates[ CurrentStackIndex - 1 ];
            return state;
        }

        public int GetNumStates()
        {
            return CurrentStackIndex;
        }

        // Pop item off stack
        void PopState()
        {
            // Top pop it off the stack
            GameState state = GameStates[ --CurrentStackIndex ];
            state.Deinitialize();

            // Clear the slot so the popped state is not kept referenced.
            GameStates[ CurrentStackIndex ] = null;

            // send focus if there is another state
            if ( CurrentStackIndex > 0 )
            {
                GameState topState = GameStates[ CurrentStackIndex - 1 ];
                topState.GotFocus();
            }
        }

        // push new state onto the stack
        void PushState(GameState new_state)
        {
            GameStates[ CurrentStackIndex++ ] = new_state;
            new_state.Initialize();
            new_state.GotFocus();
        }

        // =================== SYSTEMS CALLS ============
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            if ( CurrentStackIndex > 0 )
            {
                // find first state to draw, normally its the top one but if might not be 
                int firstState = CurrentStackIndex - 1;
                // Walk down while each state allows the one beneath to draw. The bottom state's
                // flag is never read.
                for(;firstState > 0; --firstState)
                {
                    if ( false == GameStates[ firstState ].ShouldDrawPrevious )
                        break;
                }

                // draw the the top on up
                for ( int i = firstState; i < CurrentStackIndex; i++ )    // 0 = bottom, n-1 top
                {
                    GameStates[ i ].Draw( gameTime );
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // pop as many states as requested
            while ( NumberStatesToPop > 0 )
            {
                PopState();
                NumberStatesToPop--;
            }

            // push over the queued state
            if ( queuedState != null )
            {
                // Cleared before pushing, so a ChangeState made from Initialize or GotFocus stays
                // queued for the next Update.
                GameState tempState = queuedState;
                queuedState = null;
                PushState( tempState );
            }


            if ( CurrentStackIndex > 0 )
            {
                // find the first state to update
                // the top one is should be but if the current state doesn't want the stuff
                // underneath it to do an update, find the one dont....
                int firstState = CurrentStackIndex - 1;
                for ( ; firstState > 0; --firstState )
                {
                    if ( false == GameStates[ firstState ].ShouldUpdatePrevious )
                        break;
                }

                // The bound is read every pass, so a state pushed immediately during this loop is
                // also updated this frame.
                for ( int i = firstState; i < CurrentStackIndex; i++ )
                {
                    GameStates[ i ].Update( gameTime );
                }
            }
        }

        // =================== CHANGE STATES =========================
        public void ChangeState(GameState new_state, bool remove_old_state)
        {
            // queue this up until the next time update is called
            queuedState = new_state;
            // A later call before the next Update overwrites both the queued state and the pop
            // count.
            NumberStatesToPop = ( remove_old_state ) ? 1 : 0;
        }

        public void ChangeStateImmediate(GameState newState)
        {
            PushState(newState);
        }

        public void PopStates(int num_to_pop)
        {
            // Replaces any pending pop count rather than adding to it.
            NumberStatesToPop = num_to_pop;
        }

        public void PopStatesImmediate(int numToPop)
        {
            for (int count = 0; count < numToPop; ++count)
            {
                PopState();
            }
        }
    }
}

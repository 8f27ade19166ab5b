/*
 * Stack calls that either queue changes of game state for later or apply them at once.
 */
namespace GameplayLib
{
    public interface IGameStateManager
    {
        void PopStates(int num_to_remove);
        void PopStatesImmediate(int numToRemove);
        void ChangeState(GameState new_state, bool remove_old_state);
        void ChangeStateImmediate(GameState newState);
    }
}

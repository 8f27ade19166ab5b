/*
 * Game phases, from InProgress through an ending delay and curtain steps to Ended.
 */
namespace Matchem.Logic
{    
    public enum GameStatus
    {
        InProgress,
        WaitingForAdvance,
        Advance,
        EndingDelay,
        EndingCurtainClosing,
        EndingCurtainFading,
        Ended
    }
}

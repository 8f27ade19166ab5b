/*
 * Declares fixed scoring constants for game logic; the class holds no state and computes nothing
 * itself.
 */
using Microsoft.Xna.Framework;



namespace Matchem.Logic
{
    class GameLogic
    {
        public const int        ScorePerMatch = 100;
        public const uint       ScoreForOneBonusChance = 500;
        public const uint       ScoreForOneBonusTimeMilli = 1;
        public const int        FirstMatchScore = 500;
    }
}

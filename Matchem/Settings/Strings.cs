/*
 * Shared text fragments for on-screen labels, plus digit lookup tables indexed by a digit value
 * from 0 to 9.
 */
namespace Matchem.Settings
{
    static class Strings
    {
        internal static readonly string Colon = ":";
        internal static readonly string Chapter = "Chapter: ";
        internal static readonly string Combo = "Combo: ";
        internal static readonly string Score = "Score: ";
        internal static readonly string Time = "Time:";
        internal static readonly string Tries = "Tries:";
        internal static readonly string X = "X";
        internal static readonly string Plus = "+"; 


        /// <summary>
        /// Same layout as ONEDIGIT except that index 0 maps to a space, so a zero digit renders
        /// blank; ONEDIGITCOMBO prefixes each digit with X, so index 3 gives "X3".
        /// </summary>
        internal static readonly string[] ONEDIGITNOZERO = { " ", "1", "2", "3", "4", "5", "6", "7", "8", "9"};
        internal static readonly string[] ONEDIGIT = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" }; 
        internal static readonly string[] ONEDIGITCOMBO = { "X0", "X1", "X2", "X3", "X4", "X5", "X6", "X7", "X8", "X9"};
    }


}

/*
 * Three play modes; the trailing Count equals three, the number of modes.
 */
namespace Matchem.Logic
{
    public enum GameMode
    {
        TimeAttack,
        Challenge,
        Survival,
        Count
    }
}

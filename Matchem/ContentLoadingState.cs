/*
 * Lists content loading stages with explicit values from Unloaded (0) to AllLoaded (12), so each
 * stage keeps a fixed number and order.
 */
namespace Matchem
{
    public enum ContentLoadingState
    {
        Unloaded               = 0,
        Loading                = 1,
        MainMenuLoaded         = 2, 
        GameModeSelectionLoaded= 3,
        StageSelectionLoaded   = 4,
        OptionLoaded = 5,
        CreditsLoaded = 6,
        GameLoaded = 7,
        InGameMenuLoaded = 8,
        MatchingSoundLoaded    = 9,
        UnmatchingSoundLoaded  = 10,
        AmbientVoiceLoaded     = 11,
        AllLoaded              = 12,
    }
}

namespace Matchem.Logic
{
    public struct ModeScore        
    {
        public uint Score;

        //Used for Challege (clear count) and Survival (remaining hearts) game modes
        public int Completed;
        /// <summary>
        /// Reserved0 to Reserved5 are spare slots; only Reserved5 has a use noted here.
        /// </summary>
        public int Reserved0;
        public int Reserved1;
        public int Reserved2;
        public int Reserved3;
        public int Reserved4;
        public int Reserved5; // Used for gamer services queue id/index

        public string ScoreString;

        public string GamerTag;
    }
}

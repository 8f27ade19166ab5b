namespace Matchem
{
#if WINDOWS || XBOX
    static class Program
    {
        /// The main entry point for the application.
        static void Main(string[] args)
        {
            using (MatchemGame game = new MatchemGame())
            {
                game.Run();
            }
        }
    }
#endif
}

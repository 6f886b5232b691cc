/*
 * Entry point: creates the game, runs it, and disposes it when Run returns.
 */
namespace Astralia
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (AstraliaGame game = new AstraliaGame())
            {
                game.Run();
            }
        }
    }
}

/*
 * Starts the program by creating a Game1 and calling its Run method.
 */
namespace Syletix
{
    static class Program
    {
        static void Main(string[] args)
        {
            new Game1().Run();
        }
    }
}

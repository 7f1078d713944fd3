/*
 * Entry point: builds the console and returns the exit code from Run.
 */
namespace renlatra
{
    internal class Program
    {
        static int Main(string[] args)
        {
            MainWindow window = new MainWindow();
            return window.Run(args);
        }
    }
}

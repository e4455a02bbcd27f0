// Starts the example: plays the words on the command line as one game.
using System;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                Host.Play(args);
                return 0;
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }
        }
    }
}

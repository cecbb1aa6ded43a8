/*
 * Writes a greeting to the console and exits after input.
 */
using System;

namespace HelloCS
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            Console.WriteLine("Hello world!");
            // Blocks until a line is entered or input ends.
            Console.ReadLine();
        }
    }
}

// The start of DrainPlan: `dotnet run --project player -- [drawing.drainage]` plays the Unity player's part (see Player).
using System;

namespace DrainPlanPlayer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            return Player.Run(Console.In, args, PlayerOptions.Interactive());
        }
    }
}

// Stand-in for the account server and the game-logic server: one console program on 127.0.0.1 that keeps its players in memory.
using System;

public static class GameServerProgram
{
    public static int Main(string[] args)
    {
        Console.Error.WriteLine("GameServer: no endpoints yet");
        return 0;
    }
}

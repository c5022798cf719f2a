// The example program: starts one job as a Unity scene would, then runs the stand-in's frame loop.
using System;
using System.Linq;

public static class Program
{
    public static int Main(string[] args)
    {
        string mode = args.Length > 0 ? args[0] : string.Empty;
        string[] rest = args.Skip(1).ToArray();
        switch (mode)
        {
            case "battle": Host.Init(); return BattleExample.Battle(rest);
            case "ui": Host.Init(); return BattleExample.Ui(rest);
            case "skill": Host.Init(); return BattleExample.Skill(rest);
            case "update": return UpdateExample.Run(rest);
            default:
                Console.WriteLine("usage: Example.exe battle [attackerPos] [defenderPos ...] | ui | skill [attackerPos] [defenderPos] | update [streamingAssetsDir] [persistentDir]");
                return 2;
        }
    }
}

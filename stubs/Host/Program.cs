// Stand-in for the BricsCAD program itself: `bricscad.exe [drawing]` loads ZALBENEX.dll from its own folder,
// opens the drawing and reads the command line from standard input. The logic is Bricscad.Host.HostSession
// in the BricsCAD API stand-in; BricsCAD can't be had here.
using System;

namespace BricscadHost
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            Console.Out.Flush();
            var output = new System.IO.StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
            return Bricscad.Host.HostSession.RunConsole(args, Console.In, output, Console.IsInputRedirected);
        }
    }
}

using System;

namespace DD_arc
{
    /// <summary>
    /// One console line, rewritten in place with '\r': a bar, the percentage and
    /// nowFile/totalFiles. Only Console.Write is used, so it also works when the output is not a
    /// terminal.
    /// </summary>
    class ProgressBar : IDisposable
    {
        private const int blockCount = 20;

        public int totalFiles;
        public int nowFile;

        public void Report(double value)
        {
            int blocks = (int)(value * blockCount);
            Console.Write("\r[" + new string('#', blocks) + new string('-', blockCount - blocks) + "] " + (int)(value * 100) + "% " + nowFile + "/" + totalFiles);
        }

        public void Dispose()
        {
            Console.WriteLine();
        }
    }
}

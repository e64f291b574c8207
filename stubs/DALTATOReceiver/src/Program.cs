// Plain stand-in for DALTATOReceiver, the outside DICOM receiver program that TorbeLia starts
// (Options.startProcesses) and stops when it closes. It receives nothing: it only runs until it is
// stopped, so that starting and stopping it work.
using System.Threading;

namespace DALTATOReceiver
{
    static class Program
    {
        static void Main(string[] args)
        {
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

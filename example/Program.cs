// Example caller of PGDRIVER2DLL: it does the calling program's part and no more.
using System;
using PGDRIVER2DLL;

namespace Example
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            // No arguments: the device configuration dialog (pick cards, scan, edit, reboot, save).
            new NetworkInfo().DeviceShowDlgConfig();
            return 0;
        }
    }
}

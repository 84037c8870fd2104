// Stand-in for the Windows shell's opening of a document (Process.Start(fileName)): Mono's
// shell-execute of a document fails on Linux with "Access denied". Compiled in only off
// Windows. It hands the file on to xdg-open, the Linux desktop's way to open it in its viewer.
namespace FirmarPDFShell
{
    static class Process
    {
        public static System.Diagnostics.Process Start(string fileName)
        {
            return System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdg-open", "\"" + fileName + "\"") { UseShellExecute = false });
        }
    }
}

// Stand-in for Windows' certificate-picking dialog (X509Certificate2UI), which Mono's
// System.Security doesn't have (it throws NotImplementedException). Compiled in only off
// Windows. It does the dialog's work on the console: lists the certificates, reads the
// number of one; an empty or unknown answer is Cancel (an empty collection).
namespace FirmarPDFShell
{
    using System;
    using System.Security.Cryptography.X509Certificates;

    public static class X509Certificate2UI
    {
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag)
        {
            Console.Out.WriteLine(title);
            Console.Out.WriteLine(message);
            for (int i = 0; i < certificates.Count; ++i)
                Console.Out.WriteLine((i + 1) + ") " + certificates[i].Subject);

            X509Certificate2Collection selected = new X509Certificate2Collection();
            int number;
            if (int.TryParse(Console.In.ReadLine(), out number) && number >= 1 && number <= certificates.Count)
                selected.Add(certificates[number - 1]);
            return selected;
        }
    }
}

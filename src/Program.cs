/*
 * Reads the command line and calls one of two operations. Six arguments beginning with firmar go
 * to SignHashed, and two beginning with validar go to Validar. Anything else prints the usage
 * lines.
 */
namespace FirmarPDFShell
{
    using System;

    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            FirmaPDF firma = new FirmaPDF();
            if (args.Length == 6 && args[0] == "firmar")
            {
                // bool.Parse runs before SignHashed is called, so a last argument other than true
                // or false throws FormatException before any signing.
                firma.SignHashed(args[1], args[2], args[3], args[4], bool.Parse(args[5]));
            }
            else if (args.Length == 2 && args[0] == "validar")
            {
                firma.Validar(args[1]);
            }
            else
            {
                Console.Out.WriteLine("FirmarPDFShell firmar <entrada.pdf> <salida.pdf> <razon> <lugar> <cfo: true|false>");
                Console.Out.WriteLine("FirmarPDFShell validar <archivo.pdf>");
            }
        }
    }
}

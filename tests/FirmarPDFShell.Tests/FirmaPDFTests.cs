/*
 * Tests the program end to end. The Setup fixture is built before the tests and disposed after
 * them: it imports the signer's certificate, adds two roots, writes an input PDF and makes its
 * temporary directory the working directory. Each test runs the program's entry point in-process
 * with a scripted picker answer on standard input. It then inspects the written PDFs with
 * iTextSharp, or the captured console text. All tests share that directory, the console and the
 * process environment.
 */
namespace FirmarPDFShell.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using iTextSharp.text;
    using iTextSharp.text.pdf;
    using Xunit;

    // Once for the run: the signer's certificate and key in a temporary CurrentUser "My" store,
    // both roots in Mono's LocalMachine "AuthRoot" folder, a one-page input PDF; undone after.
    public class Setup : IDisposable
    {
        const string AuthRoot = "/usr/share/.mono/certs/AuthRoot/";
        readonly string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        public readonly string Root, OtherRoot;

        public Setup()
        {
            Directory.CreateDirectory(dir);
            // This is set before certmgr starts, since the child inherits it, so the CurrentUser
            // store lands inside dir and goes with it in Dispose.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            // -add stores the certificate and -importKey its private key from the
            // password-protected PFX. Waiting on each keeps the two imports in order and finished
            // before any test.
            foreach (string verb in new[] { "-add", "-importKey" })
                Process.Start(new ProcessStartInfo("certmgr", verb + " -c -p prueba My " + data + "/signer.pfx") { UseShellExecute = false, RedirectStandardOutput = true }).WaitForExit();
            Directory.CreateDirectory(AuthRoot);
            Root = AddRoot("root");
            OtherRoot = AddRoot("otherroot");

            // Every relative name used here and by the tests, such as in.pdf or out1.pdf, now
            // resolves inside dir.
            Directory.SetCurrentDirectory(dir);
            Document document = new Document();
            PdfWriter.GetInstance(document, new FileStream("in.pdf", FileMode.Create));
            document.Open();
            document.Add(new Paragraph("Documento de prueba"));
            document.Close();
        }

        // The picker's number of the root, in the store's order
        string AddRoot(string name)
        {
            File.Copy(data + "/" + name + ".cer", AuthRoot + "FirmarPDFShell.Tests." + name + ".cer", true);
            X509Store store = new X509Store(StoreName.AuthRoot, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            // IndexOf compares certificates in the reopened store, which now holds the copied
            // file. If the root is third, index is 2 and "3" is returned, the line the picker
            // prints for it. A root not found gives -1 and so "0", which the picker treats as
            // Cancel.
            int index = store.Certificates.IndexOf(new X509Certificate2(data + "/" + name + ".cer"));
            store.Close();
            return (index + 1).ToString();
        }

        public void Dispose()
        {
            // These are the two files AddRoot copied. The recursive delete removes the temporary
            // store, in.pdf and every output PDF.
            File.Delete(AuthRoot + "FirmarPDFShell.Tests.root.cer");
            File.Delete(AuthRoot + "FirmarPDFShell.Tests.otherroot.cer");
            Directory.Delete(dir, true);
        }
    }

    /// <summary>
    /// One Setup instance serves all these tests, so each test writes its output under a distinct
    /// file name.
    /// </summary>
    public class FirmaPDFTests : IClassFixture<Setup>
    {
        readonly Setup setup;

        public FirmaPDFTests(Setup setup)
        {
            this.setup = setup;
        }

        // The program as a user runs it: its arguments, the picker's answer, its output
        static string Run(string answer, params string[] args)
        {
            StringWriter output = new StringWriter();
            // The trailing newline ends what ReadLine returns. An empty answer becomes an empty
            // line, which the picker reads as Cancel.
            Console.SetIn(new StringReader(answer + "\n"));
            Console.SetOut(output);
            // Main runs in this process, so Setup's environment variable and working directory
            // apply. Its exceptions arrive wrapped in TargetInvocationException.
            typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { args });
            // The port's stamper leaves the output's FileStream open (written whole): as at the
            // program's exit, its finalizer closes it, so that the test can open the file.
            GC.Collect();
            // Collect only queues finalizers. This call waits until they have run.
            GC.WaitForPendingFinalizers();
            return output.ToString();
        }

        [Fact]
        public void FirmarComercializadorSignsTheWholeDocument()
        {
            // The temporary My store holds only the signer's certificate, so answer 1 picks it.
            Run("1", "firmar", "in.pdf", "out1.pdf", "Aprobado", "Lima", "true");
            AcroFields fields = new PdfReader("out1.pdf").AcroFields;
            string name = Assert.Single(fields.GetSignatureNames());
            Assert.True(fields.SignatureCoversWholeDocument(name));
            PdfPkcs7 pk = fields.VerifySignature(name);
            Assert.True(pk.Verify());
            Assert.Equal("SHA256", pk.GetHashAlgorithm());
            Assert.Equal("Aprobado", pk.Reason);
            Assert.Equal("Lima", pk.Location);
            Assert.Equal("Firmante de Prueba", PdfPkcs7.GetSubjectFields(pk.SigningCertificate).GetField("CN"));
        }

        [Fact]
        public void FirmarColegioEncryptsAndSignsThenSignsAgainOnThe40BitBranch()
        {
            // This is a user's own temp.pdf, and the assertion below checks that signing leaves
            // its text untouched.
            File.WriteAllText("temp.pdf", "del usuario");
            Run("1", "firmar", "in.pdf", "out2.pdf", "Visado", "Cusco", "false");
            PdfReader reader = new PdfReader("out2.pdf");
            Assert.Equal(PdfWriter.STANDARD_ENCRYPTION_40, reader.GetCryptoMode());
            Assert.Single(reader.AcroFields.GetSignatureNames());
            Assert.Equal("del usuario", File.ReadAllText("temp.pdf"));

            // Re-signing the encrypted output has to keep the first signature valid next to the
            // new one.
            Run("1", "firmar", "out2.pdf", "out3.pdf", "Visado", "Cusco", "false");
            AcroFields fields = new PdfReader("out3.pdf").AcroFields;
            Assert.Equal(2, fields.GetSignatureNames().Count);
            Assert.All(fields.GetSignatureNames(), name => Assert.True(fields.VerifySignature(name).Verify()));
        }

        [Fact]
        public void FirmarWritesNothingWhenThePickerIsCancelled()
        {
            Run("", "firmar", "in.pdf", "cancelled.pdf", "Aprobado", "Lima", "true");
            Assert.False(File.Exists("cancelled.pdf"));
        }

        [Fact]
        public void ValidarChecksTheChosenRootAndTheSignedRange()
        {
            Run("1", "firmar", "in.pdf", "signed.pdf", "Aprobado", "Lima", "true");
            string output = Run(setup.Root, "validar", "signed.pdf");
            Assert.Contains("Document modified: False", output);
            Assert.Contains("Certificates verified against the KeyStore", output);
            Assert.Contains("Certificate failed", Run(setup.OtherRoot, "validar", "signed.pdf"));

            byte[] bytes = File.ReadAllBytes("signed.pdf");
            // ASCII decoding gives one char per byte, so the string index equals the byte index.
            // The first Aprobado becomes Xprobado with its length unchanged, so the byte ranges
            // still parse but the digest no longer matches.
            bytes[Encoding.ASCII.GetString(bytes).IndexOf("Aprobado")] = (byte)'X';
            File.WriteAllBytes("tampered.pdf", bytes);
            Assert.Contains("Document modified: True", Run(setup.Root, "validar", "tampered.pdf"));
        }
    }
}

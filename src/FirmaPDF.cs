/*
 * Signs PDF files with a certificate the user picks from the current user's personal store, and
 * checks a PDF's existing signatures against a root certificate the user picks from the machine's
 * AuthRoot store. To sign, iTextSharp prepares a signature field and reserves space for it, the
 * bytes around that space are read and signed externally by SignMsg as a detached SHA-256 CMS, and
 * the result is written back into the reserved space. When the cfo flag is false, the input is
 * first re-encrypted with a fixed owner password into a temporary file before signing.
 */
namespace FirmarPDFShell
{
    using iTextSharp.text.pdf;
    using PdfPKCS7 = iTextSharp.text.pdf.PdfPkcs7;
    using System;
    using System.Collections;
    using System.Linq;
    using System.Diagnostics;
    using System.IO;
    
    using System.Windows.Forms;    
    using System.Security.Cryptography.Pkcs;
    using System.Security.Cryptography.X509Certificates;
    using iTextSharp.text.exceptions;

    using Org.BouncyCastle.X509;
    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.X509.Store;

    using System.Text;
    using Org.BouncyCastle.Utilities.Collections;
    using System.Security.Cryptography;

    class FirmaPDF
    {
        public void extraer(string filePath) {

        }
        //Valiadr firmas
        public void Validar(String filePath) {
            // The list holds at most the one certificate the user picked, and it is empty when the
            // dialog is cancelled.
            ArrayList ar = GetCertificateV();
            if (ar != null)
            {
                PdfReader reader = new PdfReader(filePath);
                AcroFields af = reader.AcroFields;
                var names = af.GetSignatureNames();
                for (int k = 0; k < names.Count; ++k)
                {
                    String name = names[k];
                    Console.Out.WriteLine("Signature name: " + name);
                    Console.Out.WriteLine("Signature covers whole document: " + af.SignatureCoversWholeDocument(name));
                    Console.Out.WriteLine("Document revision: " + af.GetRevision(name) + " of " + af.TotalRevisions);
                    // VerifySignature parses the PKCS#7 object stored in the named signature
                    // field.
                    PdfPKCS7 pk = af.VerifySignature(name);
                    DateTime cal = pk.SignDate;
                    Console.Out.WriteLine("Subject: " + PdfPKCS7.GetSubjectFields(pk.SigningCertificate).GetField("CN"));

                    Org.BouncyCastle.X509.X509Certificate[] certs = pk.Certificates;
                    // Verify recomputes the digest over the signed byte range, so false means the
                    // bytes changed; the value is negated to print it as "modified".
                    Console.Out.WriteLine("Document modified: " + !pk.Verify());

                    // The chain is checked at the signing date with no CRLs; null means it passed,
                    // otherwise the second element of the result carries the failure text.
                    Object[] fails = PdfPKCS7.VerifyCertificates(certs, ar.Cast<Org.BouncyCastle.X509.X509Certificate>().ToList(), null, cal);
                    if (fails == null)
                        Console.Out.WriteLine("Certificates verified against the KeyStore");
                    else
                        Console.Out.WriteLine("Certificate failed: " + fails[1]);

                }
            }
        }

        //Firmar PDF
        public void SignHashed(string filePath, string fileexit, string razon, string lugar, bool cfo) {
            Form1 messageBoxCS = new Form1();
            messageBoxCS.Show();
            // Null when the dialog is cancelled; then no output is written and the form is simply
            // closed.
            X509Certificate2 certificate = GetCertificate();
            if (certificate != null)
            {
                // recupero el certificato per firmare
                X509CertificateParser cp = new X509CertificateParser();
                // The chain holds only the signing certificate, converted to a BouncyCastle
                // certificate for iTextSharp, with no intermediates.
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(certificate.RawData) };
                PdfStamper stp;
                PdfReader reader;
                // The temporary file is created in every branch and is deleted only after signing
                // finishes.
                string temp = Path.GetTempFileName();

                if (cfo) {
                    //comercializador
                    reader = new PdfReader(filePath);
                    // '\0' keeps the PDF version and true appends the signature as an incremental
                    // update, so earlier revisions stay byte-for-byte intact.
                    stp = PdfStamper.CreateSignature(reader, new FileStream(fileexit, FileMode.Create, FileAccess.Write), '\0', null, true);
                } else {
                    //colegio
                    PdfReader reader1 = new PdfReader(filePath);
                    Encoding encodingASCII = Encoding.ASCII;
                    byte[] password = encodingASCII.GetBytes("OWNER_PASSWORD_PLACEHOLDER");
                    
                    // A document that already uses 40-bit standard encryption is opened directly
                    // with the owner password; any other document is rewritten first.
                    if (reader1.GetCryptoMode() == PdfWriter.STANDARD_ENCRYPTION_40) {
                        reader = new PdfReader(filePath, password);
                        stp = PdfStamper.CreateSignature(reader, new FileStream(fileexit, FileMode.Create, FileAccess.Write), '\0', null, true);
                    } else {
                        var fileStreamOutput = new FileStream(temp, FileMode.Create, FileAccess.Write);
                        PdfStamper stamper = new PdfStamper(reader1, fileStreamOutput);
                        // false selects 40-bit encryption, with no user password and printing as
                        // the only permission; reopening with the owner password at the next step
                        // gives the stamper full rights.
                        stamper.SetEncryption(false, null, "OWNER_PASSWORD_PLACEHOLDER", PdfWriter.ALLOW_PRINTING);
                        stamper.Close();
                        fileStreamOutput.Close();

                        reader = new PdfReader(temp, password);
                        stp = PdfStamper.CreateSignature(reader, new FileStream(fileexit, FileMode.Create, FileAccess.Write), '\0', null, true);
                        
                    }
                }
                
                var appearance = stp.SignatureAppearance;
                // No private key is passed because the signature is produced by SignMsg; the chain
                // is only used for the appearance and the signer name.
                appearance.SetCrypto(null, chain, null, null);
                appearance.Reason = razon;
                appearance.Location = lugar;

                appearance.SignDate = DateTime.Now;
                appearance.Render = PdfSignatureAppearance.SignatureRender.NameAndDescription;

                // specify the filter and subfilter for the signature dictionary
                var dic = new PdfSignature(PdfName.AdobePpkms, PdfName.AdbePkcs7Detached);
                dic.Date = new PdfDate(appearance.SignDate);
                dic.Name = PdfPKCS7.GetSubjectFields(chain[0]).GetField("CN");
                if (appearance.Reason != null)
                {
                    dic.Reason = appearance.Reason;
                
                }
                if (appearance.Location != null)
                {
                    dic.Location = appearance.Location;
                }
                appearance.CryptoDictionary = dic;

                // reserve space for the signature dictionary
                int estimatedSize = 4000;

                var exc = new System.util.NullValueDictionary<PdfName, int>();
                // Contents is written as hex, two characters per byte plus the enclosing angle
                // brackets: 4000 * 2 + 2 = 8002 characters.
                exc[PdfName.Contents] = estimatedSize * 2 + 2;
                // PreClose writes everything except Contents, which fixes the byte range that gets
                // signed.
                appearance.PreClose(exc);

                var range = new MemoryStream();

                // read the signed byte range
                 var rg = appearance.RangeStream;
                int read = 0;
                byte[] buff = new byte[8192];
                // The range stream yields the whole output except the reserved Contents gap, in
                // 8192-byte chunks.
                while ((read = rg.Read(buff, 0, 8192)) > 0)
                 {
                    range.Write(buff, 0, read);
                }
                

                // Detached mode means the CMS holds only the signature over these bytes, not the
                // bytes themselves.
                var sh = SignMsg(range.ToArray(), certificate, true);
                 // The buffer must be exactly the reserved size; a shorter signature is left
                 // zero-padded, and one longer than 4000 bytes makes Array.Copy throw.
                 var paddedSig = new byte[estimatedSize];

                 var dic2 = new PdfDictionary();

                 Array.Copy(sh, 0, paddedSig, 0, sh.Length);

                 //we add the signature to the document
                 dic2.Put(PdfName.Contents, new PdfString(paddedSig).SetHexWriting(true));
                 // Close fills the Contents gap and finishes writing the output file.
                 appearance.Close(dic2);

                 File.Delete(temp);

                // Opens the signed file with the program associated with its type.
                Process.Start(fileexit);

            }
            // Runs both after signing and when no certificate was chosen.
            messageBoxCS.Close();
        }

        public static byte[] SignMsg(byte[] msg, X509Certificate2 signerCert, bool detached)
        {
            // Create the SignedCms envelope object
            // based on PKCS #7 with message passed in argument
            var contentInfo = new ContentInfo(msg);
            var signedCms = new SignedCms(contentInfo, detached);

            // Create the object that define signing attributes
            var cmsSigner = new CmsSigner(signerCert);
            // Only the signer's own certificate is embedded in the CMS.
            cmsSigner.IncludeOption = X509IncludeOption.EndCertOnly;
            cmsSigner.DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1"); // SHA-256
            // Passing false lets the platform show a prompt, such as a PIN request, when the
            // private key needs it.
            signedCms.ComputeSignature(cmsSigner, false);
            return signedCms.Encode();
        }

        private static void ThreadTask()  
        {  
            Form1 messageBoxCS = new Form1();
            messageBoxCS.Show();
        } 

        //Obtener Certificado para firmar
        public static X509Certificate2 GetCertificate()
        {
            Form1 messageBoxCS = new Form1();

            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certCollection = store.Certificates;
            
            X509Certificate2 x509Certificate2 = null;

            // The single-selection dialog returns an empty collection when cancelled, which leaves
            // the result null.
            X509Certificate2Collection parte = X509Certificate2UI.SelectFromCollection(certCollection,
                 "Certificates", "Select one to sign", X509SelectionFlag.SingleSelection);
            if (parte.Count > 0) {

                X509Certificate2Enumerator enumerator = parte.GetEnumerator();
                enumerator.MoveNext();
                x509Certificate2 = enumerator.Current;
            }

            store.Close();
            return x509Certificate2;
        }

        //Obtener los certificados para validar el firmado PDF
        public static ArrayList GetCertificateV()
        {

            // Validation draws on the machine-wide third-party root store, unlike signing, which
            // uses the user's personal store.
            X509Store store = new X509Store(StoreName.AuthRoot, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certCollection = store.Certificates;

            X509Certificate2Collection parte = X509Certificate2UI.SelectFromCollection(certCollection,
                "Certificates", "Select one to sign", X509SelectionFlag.SingleSelection);
            ArrayList certlist = new ArrayList();
            if (parte.Count > 0)
            {
                X509Certificate2Enumerator enumerator = parte.GetEnumerator();
                enumerator.MoveNext();

                X509CertificateParser cp = new X509CertificateParser();
                // Converted to a BouncyCastle certificate because iTextSharp's certificate
                // verification takes BouncyCastle types.
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(enumerator.Current.RawData) };
                certlist.Add(chain[0]);
            }

            store.Close();
            return certlist;
        }
        
    }
}

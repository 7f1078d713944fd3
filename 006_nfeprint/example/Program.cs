/*
 * Drives the nfeprint library from the command line. With --setup it stores the template folder
 * and the logo path under HKCU\nfe. Otherwise it renders the given NF-e as HTML files in an output
 * folder. Every document gets the same registry key name and reads its template folder from that
 * key, so --setup has to run before printing. The Danfe is always printed. The CCe is printed only
 * when the Danfe reports Autorizada, and the Cancelamento page only when the cancellation event
 * file exists next to the NF-e.
 */
using System;
using System.IO;
using Microsoft.Win32;
using nfeprint;

namespace nfeprint.Example
{
    /// <summary>
    /// nfeprint.Example.exe --setup &lt;templates folder&gt; [logo file]: writes the registry settings.
    /// nfeprint.Example.exe &lt;NF-e or -procNFe.xml&gt; [output folder]: prints the DANFE, the CC-e
    /// (authorised NF-e only; its event file sits beside it) and, for a cancelled NF-e (its event
    /// 110111-&lt;key&gt;-procEventoNfe.xml beside it), the Cancelamento page as HTML.
    /// </summary>
    static class Program
    {
        const String ChaveRegistro = "nfe";

        /// <summary>
        /// Returns 1 only when there are no arguments. A cancelled print still ends with 0.
        /// </summary>
        static int Main(String[] args)
        {
            // A bare "--setup" with no folder does not match here, so it is treated as the NF-e
            // file name below.
            if (args.Length >= 2 && args[0] == "--setup")
            {
                using (RegistryKey chave = Registry.CurrentUser.CreateSubKey(ChaveRegistro))
                {
                    // Paths are stored absolute, so the documents find them later from any working
                    // directory.
                    chave.SetValue("DiretorioNFeModelos", Path.GetFullPath(args[1]));
                    // When no logo is given, logo.png in the templates folder is stored instead.
                    // For example, "--setup C:\modelos" stores C:\modelos\logo.png.
                    chave.SetValue("DanfeLogo", args.Length > 2 ? Path.GetFullPath(args[2]) : Path.Combine(Path.GetFullPath(args[1]), "logo.png"));
                }
                Console.WriteLine("HKCU\\" + ChaveRegistro + ": DiretorioNFeModelos=" + Path.GetFullPath(args[1]));
                return 0;
            }
            if (args.Length < 1)
            {
                Console.WriteLine("uso: nfeprint.Example.exe --setup <pasta dos modelos> [logotipo] | <arquivo NF-e> [pasta de saida]");
                return 1;
            }

            // Made absolute so that GetDirectoryName below returns the file's folder even for a
            // bare file name.
            String arquivoNFe = Path.GetFullPath(args[0]);
            String saida = args.Length > 1 ? args[1] : ".";
            // Creating the folder does nothing if it already exists.
            Directory.CreateDirectory(saida);

            Danfe danfe = new Danfe(arquivoNFe, ChaveRegistro);
            Imprime(danfe, saida);

            if (danfe.getSituacao() == Danfe.Situacao.Autorizada)
            {
                Imprime(new CCe(arquivoNFe, ChaveRegistro), saida);
            }
            // For example, <chave>-procNFe.xml gives 110111-<chave>-procEventoNfe.xml in the same
            // folder. A plain <chave>.xml gives the same name.
            String eventoCancelamento = Path.Combine(Path.GetDirectoryName(arquivoNFe),
                "110111-" + Path.GetFileNameWithoutExtension(arquivoNFe).Replace("-procNFe", "") + "-procEventoNfe.xml");
            if (File.Exists(eventoCancelamento))
            {
                Imprime(new Cancelamento(ChaveRegistro), saida);
            }
            return 0;
        }

        static void Imprime(DocumentoEletronico documento, String saida)
        {
            String arquivo = Path.Combine(saida, documento.getDocumentName() + ".html");
            if (documento.Imprime(arquivo))
            {
                Console.WriteLine(documento.getDocumentName() + ": " + arquivo);
            }
            else
            {
                Console.WriteLine(documento.getDocumentName() + ": impressão cancelada");
            }
        }
    }
}

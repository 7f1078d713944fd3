/*
 * Tests for the nfeprint printers. Danfe, CCe and Cancelamento are built from XML fixtures in the
 * output's data folder and from an HKCU registry key, and the checks run on the HTML each
 * produces. The constructor runs before each test and sets the thread culture to pt-BR, so decimal
 * commas, thousands dots and dd/MM/yyyy dates match the expected strings. It also rewrites the
 * key's template folder and logo path. The printers get only the key name, so they presumably find
 * their templates through those values. Tests look for fixed fragments of the output, count page
 * breaks, or check the file a printer writes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using nfeprint;
using Xunit;

// The registry key is shared by every test here.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace nfeprint.Tests
{
    // Amounts print in pt-BR.
    public class PrintTests
    {
        /// <summary>
        /// Subkey under HKEY_CURRENT_USER that the constructor fills and that every printer in
        /// these tests is given as its second or only argument.
        /// </summary>
        const String Chave = "nfeprint.Tests";
        /// <summary>
        /// Access key of the fixture NF-e: the authorised file is named after it, and the DANFE
        /// must print it after "Chave de acesso:".
        /// </summary>
        const String ChaveNFe = "35240112345678000190550010000012341123456789";
        static readonly String Base = AppDomain.CurrentDomain.BaseDirectory;
        static readonly String Assinada = Path.Combine(Base, "data", "nfe.xml");
        /// <summary>
        /// File name "&lt;key&gt;-procNFe.xml"; CCeWithoutEventFileCancelsThePrint copies it under
        /// this same name into an empty folder.
        /// </summary>
        static readonly String Autorizada = Path.Combine(Base, "data", ChaveNFe + "-procNFe.xml");

        public PrintTests()
        {
            // pt-BR formats 1032.25 as "1.032,25" and 12.5 with three decimals as "12,500".
            // Without this, the value assertions would depend on the machine's culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
            // CreateSubKey also opens an existing key, so each run overwrites the two values
            // instead of failing on a key left by an earlier run.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Chave))
            {
                // Absolute paths under the test output folder, so the templates are found whatever
                // the working directory.
                key.SetValue("DiretorioNFeModelos", Path.Combine(Base, "templates"));
                key.SetValue("DanfeLogo", Path.Combine(Base, "templates", "logo.png"));
            }
        }

        /// <summary>
        /// Splits on the CSS property text, so HTML with one "page-break-after" gives two parts.
        /// The tests read the number of parts as the number of pages.
        /// </summary>
        static String[] Paginas(String html)
        {
            return html.Split(new[] { "page-break-after" }, StringSplitOptions.None);
        }

        [Fact]
        public void DanfeOfSignedNFeTakesKeyFromIdAndFormatsParties()
        {
            // The signed NF-e has no protocol, so the access key must come from its Id attribute.
            Danfe danfe = new Danfe(Assinada, Chave);
            String html = danfe.GeraHtml();

            // The signed-only file yields Situacao.Gerada; the authorised file in the next test
            // yields Autorizada.
            Assert.Equal(Danfe.Situacao.Gerada, danfe.getSituacao());
            Assert.Equal("DANFE 1234", danfe.getDocumentName());
            Assert.Contains("Chave de acesso: " + ChaveNFe, html);
            Assert.Contains("Nº 0001234 Série 1", html);
            Assert.Contains("CNPJ: 12.345.678/0001-90", html);
            Assert.Contains("CNPJ / CPF: 123.456.789-09", html);
            Assert.Contains("BELA VISTA - 01310-100", html);
            Assert.Contains("Data da emissão: 15/01/2024", html);
            Assert.Contains("Hora da saída: 08:05:00", html);
            // Label, spaces and then a tag straight away: the protocol cell is empty for a file
            // with no authorisation.
            Assert.Contains("Protocolo de autorização:  <", html);
            Assert.Contains("<img src=", html);
            Assert.Contains("<svg", html);
            // No placeholder of the form "{NAME}" (capital letters and spaces in braces) may be
            // left, so every such template field was filled.
            Assert.DoesNotMatch(new Regex(@"\{[A-Z ]+\}"), html);

            // With no carrier tax ID, as when nothing is shipped, its field is left blank.
            String semTransportadora = Path.GetTempFileName();
            // Copies the fixture to a temp file with the carrier's CNPJ element removed. If that
            // exact text were missing, the copy would be unchanged and the next assertion would
            // fail.
            File.WriteAllText(semTransportadora, File.ReadAllText(Assinada).Replace("<CNPJ>98765432000155</CNPJ>", ""));
            // The value is empty and directly followed by the end of the cell and row.
            Assert.Contains("CNPJ / CPF: </td></tr>", new Danfe(semTransportadora, Chave).GeraHtml());
        }

        [Fact]
        public void DanfeOfAuthorisedNFePrintsProtocolAndValues()
        {
            Danfe danfe = new Danfe(Autorizada, Chave);
            String html = danfe.GeraHtml();

            Assert.Equal(Danfe.Situacao.Autorizada, danfe.getSituacao());
            // The time is printed as written in the file, on the 24-hour clock.
            Assert.Contains("135240000012345 15/01/2024 14:36:10", html);
            // The total as pt-BR text, with a thousands dot and a decimal comma.
            Assert.Contains("Valor total da nota: 1.032,25", html);
            // One instalment row: number, due date, amount.
            Assert.Contains("<td>001</td><td>15/02/2024</td><td>516,13</td>", html);
            Assert.Contains("Peso bruto: 12,500", html);
            Assert.Contains("Frete por conta: 0 - Emitente", html);
            // The ampersand in the name must reach the HTML escaped as &amp;.
            Assert.Contains("JOAO DA SILVA &amp; FILHOS", html);
        }

        [Fact]
        public void LongDescriptionSpillsOverSlotsAndItemsOverflowToNewPage()
        {
            String[] paginas = Paginas(new Danfe(Autorizada, Chave).GeraHtml());

            // Exactly one page break: the items need more slots than the first page holds.
            Assert.Equal(2, paginas.Length);
            // Item 1 takes three slots: its columns once, then only the rest of its description.
            Assert.Contains("<td>A100</td><td>PARAFUSO SEXTAVADO ACO INOX M8 X 40 MM ROS</td>", paginas[0]);
            Assert.Contains("<tr><td></td><td>CA INTEIRA CX 100LOTE 2024-01 VALIDADE IND</td><td></td>", paginas[0]);
            Assert.Contains("<tr><td></td><td>ETERMINADA</td><td></td>", paginas[0]);
            Assert.Contains("<td>B200</td>", paginas[0]);
            // C300 is not split across pages: it moves whole to the second page.
            Assert.DoesNotContain("C300", paginas[0]);
            Assert.Contains("<td>C300</td><td>PORCA SEXTAVADA M8</td><td>73181600</td><td>120</td>", paginas[1]);
            // Both instalments were used on the first page.
            Assert.DoesNotContain("516,1", paginas[1]);
        }

        [Fact]
        public void CCePrintsTheCorrectionEvent()
        {
            // CCe gets the authorised NF-e path. Copied alone to an empty folder, the same file
            // makes Imprime fail, so the correction event is read from another file in the fixture
            // folder.
            CCe cce = new CCe(Autorizada, Chave);
            String saida = Path.Combine(Path.GetTempPath(), "nfeprint-cce.html");

            // Imprime writes the HTML to the given path and returns true; the file is then read
            // back.
            Assert.True(cce.Imprime(saida));
            String html = File.ReadAllText(saida);
            Assert.Contains("Correção: Onde se le PEDIDO 5678 leia-se PEDIDO 5679", html);
            Assert.Contains("Protocolo: 135240000012399 17/01/2024 09:10:15", html);
            // Unlike the DANFE, the CC-e prints the emission time along with the date.
            Assert.Contains("NF-e nº 0001234 Série 1 Emissão: 15/01/2024 14:35:20", html);
            Assert.Contains("Situação: Evento registrado e vinculado a NF-e", html);
            // The print time is the current clock, so only its shape dd/MM/yyyy HH:mm:ss is
            // checked.
            Assert.Matches(new Regex(@"Impresso em \d\d/\d\d/\d{4} \d\d:\d\d:\d\d"), html);
        }

        [Fact]
        public void CCeWithoutEventFileCancelsThePrint()
        {
            // A fixed folder name, so the folder and its copy are reused between runs.
            String pasta = Path.Combine(Path.GetTempPath(), "nfeprint-semcce");
            Directory.CreateDirectory(pasta);
            String nfe = Path.Combine(pasta, ChaveNFe + "-procNFe.xml");
            File.Copy(Autorizada, nfe, true);
            String saida = Path.Combine(pasta, "CCe.html");
            // File.Delete ignores a missing file. Deleting here keeps an output left by an earlier
            // run from failing the final check.
            File.Delete(saida);

            Assert.False(new CCe(nfe, Chave).Imprime(saida));
            // A cancelled print leaves no output file behind.
            Assert.False(File.Exists(saida));
        }

        [Fact]
        public void CancelamentoPrintsItsTemplate()
        {
            Cancelamento cancelamento = new Cancelamento(Chave);

            // The result is the template text with nothing replaced.
            Assert.Equal(File.ReadAllText(Path.Combine(Base, "templates", "Cancelamento.html")), cancelamento.GeraHtml());
        }
    }
}

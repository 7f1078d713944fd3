using System;
using System.IO;
using System.Net;
using System.Text;
using Microsoft.Win32;
using ZXing.OneD;

namespace nfeprint
{
    /// <summary>
    /// Base of the printed documents. The registry key HKCU\&lt;ChaveRegistro&gt; names the folder of
    /// the HTML templates (DiretorioNFeModelos, holding &lt;class name&gt;.html) and the logo file
    /// (DanfeLogo). GeraHtml fills one copy of the template body per page.
    /// </summary>
    public abstract class DocumentoEletronico
    {
        public const String DATA = "dd/MM/yyyy";
        public const String HORA = "HH:mm:ss";
        public const String DATA_HORA = "dd/MM/yyyy HH:mm:ss";
        public const String CEP = "00000-000";
        public const String CNPJ = @"00\.000\.000\/0000\-00";
        public const String CPF = @"000\.000\.000\-00";
        public const String VALOR = "###,##0.00";
        public const String VALOR_V3 = "###,##0.000";
        public const String VALOR_V4 = "###,##0.0000";

        private String chaveRegistro;
        private bool novaPagina;
        private bool cancelado;

        public DocumentoEletronico(String ChaveRegistro)
        {
            chaveRegistro = ChaveRegistro;
        }

        protected abstract String MontaHtml(String pagina);

        public abstract String getDocumentName();

        /// <summary>
        /// The pages of the document, or null when the print was cancelled. The template's body is
        /// filled again, after a page break, while MontaHtml asks for a new page.
        /// </summary>
        public String GeraHtml()
        {
            String modelo = File.ReadAllText(Path.Combine(LeRegistro("DiretorioNFeModelos"), GetType().Name + ".html"));
            int inicio = modelo.IndexOf("<body>") + "<body>".Length;
            int fim = modelo.LastIndexOf("</body>");
            String corpo = modelo.Substring(inicio, fim - inicio);

            StringBuilder html = new StringBuilder(modelo.Substring(0, inicio));
            do
            {
                novaPagina = false;
                String pagina = MontaHtml(corpo);
                if (cancelado)
                {
                    return null;
                }
                html.Append(pagina);
                if (novaPagina)
                {
                    html.Append("<div style=\"page-break-after: always\"></div>");
                }
            } while (novaPagina);
            html.Append(modelo.Substring(fim));
            return html.ToString();
        }

        /// <summary>
        /// Writes the pages to arquivoSaida; false, and no file, when the print was cancelled.
        /// </summary>
        public bool Imprime(String arquivoSaida)
        {
            String html = GeraHtml();
            if (html == null)
            {
                return false;
            }
            File.WriteAllText(arquivoSaida, html);
            return true;
        }

        protected void PuxaNovaPagina()
        {
            novaPagina = true;
        }

        protected void CancelaImpressao()
        {
            cancelado = true;
        }

        protected String BuscaLogotipo()
        {
            String logo = LeRegistro("DanfeLogo");
            if (logo.Length == 0)
            {
                return String.Empty;
            }
            return "<img src=\"" + WebUtility.HtmlEncode(logo) + "\" alt=\"\" />";
        }

        /// <summary>
        /// The access key as Code 128 bars, one SVG rectangle per dark module.
        /// </summary>
        protected String GeraCodigoBarras(String chave)
        {
            if (chave == null || chave.Length == 0)
            {
                return String.Empty;
            }
            bool[] barras = new Code128Writer().encode(chave);
            StringBuilder svg = new StringBuilder("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"" + barras.Length + "\" height=\"50\">");
            for (int i = 0; i < barras.Length; i++)
            {
                if (barras[i])
                {
                    svg.Append("<rect x=\"" + i + "\" width=\"1\" height=\"50\" />");
                }
            }
            return svg.Append("</svg>").ToString();
        }

        protected String MontaEndereco(String logradouro, String numero, String complemento)
        {
            String endereco = String.Empty;
            if (logradouro.Length > 0)
            {
                endereco = logradouro;
            }
            if (numero.Length > 0)
            {
                endereco = endereco + ", " + numero;
            }
            if (complemento.Length > 0)
            {
                endereco = endereco + " " + complemento;
            }
            return endereco;
        }

        /// <summary>
        /// The NF-e writes dates as yyyy-MM-ddTHH:mm:ss with the zone offset; the offset is dropped
        /// so the time prints as written, whatever the zone of this machine.
        /// </summary>
        public static String ReadDateUTC(String data)
        {
            if (data.Length > 19 && data[10] == 'T')
            {
                return data.Substring(0, 19);
            }
            return data;
        }

        public static String Format(String valor, String mascara)
        {
            return GalveTix.General.Format.value(valor, mascara);
        }

        public static String Format(double valor, String mascara)
        {
            return GalveTix.General.Format.value(valor, mascara);
        }

        /// <summary>
        /// With mostraZero false a zero value prints as "" (item tax columns).
        /// </summary>
        public static String Format(double valor, String mascara, bool mostraZero)
        {
            if (!mostraZero && valor == 0)
            {
                return String.Empty;
            }
            return Format(valor, mascara);
        }

        private String LeRegistro(String nome)
        {
            using (RegistryKey chave = Registry.CurrentUser.OpenSubKey(chaveRegistro))
            {
                object valor = chave == null ? null : chave.GetValue(nome);
                return valor == null ? String.Empty : valor.ToString();
            }
        }
    }
}

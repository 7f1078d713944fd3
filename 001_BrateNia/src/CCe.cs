/*
 * Builds a one-page PDF of a correction letter (CC-e) for an electronic invoice from two XML
 * files: the invoice (NFe) and the correction event together with its return. GeraPdf loads both
 * documents and creates the page and title. It then calls the Imprime methods in a fixed order,
 * and each adds its own frames to the same Page. Every section reads its values from the wrapped
 * XML nodes and draws them with the shared fonts and the Borda pen. The finished document is kept
 * in Pdf and also returned.
 */
using System;
using System.Xml;
using System.Drawing;

using PdfSharp.Drawing;
using PdfSharp.Pdf;
using BrateNia.PdfHelper;
using BarcodeLib;


using XFontStyle = PdfSharp.Drawing.XFontStyleEx;
namespace BrateNia
{
    /// <summary>
    /// Gerador de PDF do DACCe
    /// </summary>
    class CCe
    {
        /// <summary>
        /// PdfDocument gerado pela classe.
        /// </summary>
        public PdfDocument Pdf{ get; private set; }

        /// <summary>
        /// Caminho do logotipo do emitente a ser impresso.
        /// </summary>
        public string Logotipo { get; set; }

        #region Fontes
        /// <summary>
        /// Each CCe instance creates its own set of Tahoma fonts: a 22 pt title, 10 pt body and
        /// field captions, and 8 pt for subtitles and the protocol block.
        /// </summary>
        private XFont FonteTitulo = new XFont("Tahoma", 22, XFontStyle.Bold);
        private XFont FonteNormal = new XFont("Tahoma", 10, XFontStyle.Regular);
        private XFont FonteForte = new XFont("Tahoma", 10, XFontStyle.Bold);
        private XFont FonteSubtitulo = new XFont("Tahoma", 8, XFontStyle.Bold);
        private XFont FontePequena = new XFont("Tahoma", 8, XFontStyle.Regular);
        #endregion

        #region Bordas
        /// <summary>
        /// A single 0.10-wide black pen draws the border of every box in the document.
        /// </summary>
        private XPen Borda = new XPen(XColors.Black, 0.10);
        #endregion

        /// <summary>
        /// Construtor da classe.
        /// </summary>
        public CCe()
        {

        }


        /// <summary>
        /// Both arguments go to XmlDocument.Load, so they are file paths or URIs, not XML text.
        /// Each call builds a new document and replaces Pdf. A missing or malformed file makes Load
        /// throw before anything is drawn.
        /// </summary>
        public PdfDocument GeraPdf(string xmlNFe, string xmlCce)
        {
            #region Obter dados dos XML
            XmlDocument xCce = new XmlDocument();
            xCce.Load(xmlCce);
            XmlNodeWrapper xCceWrapper = new XmlNodeWrapper(xCce.DocumentElement);
            // The correction file must have evento and retEvento children under its root. evento
            // supplies the requested correction, and retEvento supplies the authorization
            // protocol, registration time and status text.
            XmlNodeWrapper xEvento = new XmlNodeWrapper(xCceWrapper.SelectSingleNode("evento"));
            XmlNodeWrapper xRetEvento = new XmlNodeWrapper(xCceWrapper.SelectSingleNode("retEvento"));

            XmlDocument xNFe = new XmlDocument();
            xNFe.Load(xmlNFe);
            XmlNodeWrapper xNFeWrapper = new XmlNodeWrapper(xNFe.DocumentElement);
            // The invoice data is read from NFe/infNFe under the root element; every invoice
            // section below takes its paths relative to this node.
            XmlNodeWrapper xInfNFe = new XmlNodeWrapper(xNFeWrapper.SelectSingleNode("NFe/infNFe"));
            #endregion

            #region Cabeçalho
            // All placement below runs through this Document's single page, which starts from
            // these margins, spacing and default font.
            Document doc = new Document();
            doc.Margin = new XRect(20, 20, 20, 20);
            doc.Spacing = new XSize(5, 10);
            doc.Font = this.FonteNormal;

            Page p = doc.AddPage();
            // The full-width title box is 50 high and is drawn first, so the sections below are
            // added after it.
            LabelFrame lfTitulo = LabelFrame.AddToParent(p, p.ScaleW(100), 50, this.FonteTitulo, PdfAlignments.Center);
            lfTitulo.DrawRectangle(p.Graphics, this.Borda);
            lfTitulo.DrawString(p.Graphics, "Carta de Correção Eletrônica");

            // The sections are added in this order because each frame is placed on the page after
            // the previous ones. The comment in ImprimeDadosAutorizacao relies on it directly
            // following ImprimeDadosEmitente.
            this.ImprimeDadosEmitente(p, xInfNFe);
            this.ImprimeDadosAutorizacao(p, xRetEvento);
            this.ImprimeDadosNFe(p, xInfNFe);
            this.ImprimeDadosDestinatario(p, xInfNFe);
            this.ImprimeDadosEvento(p, xEvento, xRetEvento);
            this.ImprimeCondicoesUso(p);
            #endregion

            // The helper Document exposes the underlying PdfSharp document, which is stored so
            // callers can also read it through the Pdf property.
            this.Pdf = doc.SharpDocument;
            return this.Pdf;
        }


        /// <summary>
        /// Métodos para imprimir o Pdf
        /// </summary>
        #region Imprime Dados

        private void ImprimeDadosEmitente(Page page, XmlNodeWrapper infNFe)
        {
            // The emitter block takes half the page width and is 100 high. Its 5-point padding
            // keeps the contents off the border that is drawn right away.
            using (Frame fEmit = new Frame(page, page.ScaleW(50), 100))
            {
                fEmit.Spacing = new XSize(5, 5);
                fEmit.Padding = new XRect(5, 5, 5, 5);
                fEmit.DrawRectangle(page.Graphics, this.Borda);

                // The top 20% of the block holds the emitter name in bold; the remaining 80% is
                // split below into the logo and the address.
                LabelFrame lfNome = LabelFrame.AddToParent(fEmit, fEmit.ScaleW(100),
                    fEmit.ScaleH(20), this.FonteForte, PdfAlignments.CenterLeft);
                lfNome.DrawString(page.Graphics, infNFe.SelectSingleNode("emit/xNome").InnerText);

                // The logo frame is added even without a logo, so its 30% width stays reserved and
                // the address column keeps the same position whether or not an image is drawn.
                ImageFrame ifLogo = ImageFrame.AddToParent(fEmit, fEmit.ScaleW(30), fEmit.ScaleH(80));
                if (!string.IsNullOrEmpty(this.Logotipo))
                    ifLogo.DrawImage(page.Graphics, this.Logotipo);

                // The address column takes the other 70% and is stacked as five rows of 20% each,
                // which fills 100% of its height.
                using (Frame fEnd = new Frame(fEmit, fEmit.ScaleW(70), fEmit.ScaleH(80)))
                {
                    fEnd.Spacing = new XSize(5, 5);
                    LabelFrame lfCnpj = LabelFrame.AddToParent(fEnd, fEnd.ScaleW(100),
                                            fEnd.ScaleH(20), PdfAlignments.CenterLeft);
                    LabelFrame lfEnd = LabelFrame.AddToParent(fEnd, fEnd.ScaleW(100),
                                            fEnd.ScaleH(20), PdfAlignments.CenterLeft);
                    LabelFrame lfBairro = LabelFrame.AddToParent(fEnd, fEnd.ScaleW(100),
                                            fEnd.ScaleH(20), PdfAlignments.CenterLeft);
                    LabelFrame lfCidade = LabelFrame.AddToParent(fEnd, fEnd.ScaleW(100),
                                            fEnd.ScaleH(20), PdfAlignments.CenterLeft);
                    LabelFrame lfFone = LabelFrame.AddToParent(fEnd, fEnd.ScaleW(100),
                                            fEnd.ScaleH(20), PdfAlignments.CenterLeft);

                    lfCnpj.DrawString(page.Graphics, Comum.FormataCnpj(infNFe.SelectSingleNode("emit/CNPJ").InnerText));
                    XmlNode xLgr = infNFe.SelectSingleNode("emit/enderEmit/xLgr");
                    XmlNode nro =  infNFe.SelectSingleNode("emit/enderEmit/nro");
                    XmlNode xCpl = infNFe.SelectSingleNode("emit/enderEmit/xCpl");
                    // xLgr is required and throws if absent. A missing number or complement is
                    // passed to MontaEndereco as an empty string instead.
                    string end = Comum.MontaEndereco(xLgr.InnerText, nro != null ? nro.InnerText : string.Empty, xCpl != null ? xCpl.InnerText : string.Empty);

                    lfEnd.DrawString(page.Graphics, end);
                    lfBairro.DrawString(page.Graphics, infNFe.SelectSingleNode("emit/enderEmit/xBairro").InnerText);
                    lfCidade.DrawString(page.Graphics, infNFe.SelectSingleNode("emit/enderEmit/xMun").InnerText);

                    // The phone is optional; without it the fifth row is left empty rather than
                    // printing a bare "Fone".
                    XmlNode fone = infNFe.SelectSingleNode("emit/enderEmit/fone");
                    if (fone != null)
                        lfFone.DrawString(page.Graphics, "Fone " + Comum.FormataTelefone(fone.InnerText));
                }
            }
        }

        private void ImprimeDadosAutorizacao(Page page, XmlNodeWrapper retEvento)
        {
            //Ocupa o espaço do lado direito, no frame anterior. 
            //Fica na mesma coordenadas do fEmit (frame anterior)
            using (Frame fAutorizacao = Frame.AddToParent(page, page.ScaleW(50), 100))
            {
                #region Código de Barras
                // The right-hand block is split vertically into a 50% barcode area and two 25%
                // protocol frames, adding up to its full height of 100.
                ImageFrame ifBarra = ImageFrame.AddToParent(fAutorizacao, fAutorizacao.ScaleW(100), fAutorizacao.ScaleH(50));
                ifBarra.Padding = new XRect(3, 3, 3, 3);
                #endregion

                #region Protocolos
                Frame fProtocolos1 = new Frame(fAutorizacao, fAutorizacao.ScaleW(100), fAutorizacao.ScaleH(25));
                fProtocolos1.Padding = new XRect(3, 3, 3, 3);
                fProtocolos1.Spacing = new XSize(2, 2);
                Frame fProtocolos2 = new Frame(fAutorizacao, fAutorizacao.ScaleW(100), fAutorizacao.ScaleH(25));
                fProtocolos2.Padding = new XRect(3, 3, 3, 3);
                fProtocolos2.Spacing = new XSize(2, 2);

                LabelFrame lfLegenda1 = LabelFrame.AddToParent(fProtocolos1, fProtocolos1.ScaleW(100), fProtocolos1.ScaleH(50), this.FontePequena);
                LabelFrame lfProtocolo1 = LabelFrame.AddToParent(fProtocolos1, fProtocolos1.ScaleW(100), fProtocolos1.ScaleH(50), this.FontePequena, PdfAlignments.TopCenter);

                LabelFrame lfLegenda2 = LabelFrame.AddToParent(fProtocolos2, fProtocolos2.ScaleW(100), fProtocolos1.ScaleH(50), this.FontePequena);
                LabelFrame lfProtocolo2 = LabelFrame.AddToParent(fProtocolos2, fProtocolos2.ScaleW(100), fProtocolos1.ScaleH(50), this.FontePequena, PdfAlignments.TopCenter);
                #endregion

                #region Desenho de Fundo
                // Borders are drawn before any text or image, so the content is painted on top of
                // the lines.
                ifBarra.DrawRectangle(page.Graphics, this.Borda);
                fProtocolos1.DrawRectangle(page.Graphics, this.Borda);
                fProtocolos2.DrawRectangle(page.Graphics, this.Borda);
                #endregion

                #region Preenchimento de Dados
                XmlNode chNFe = retEvento.SelectSingleNode("infEvento/chNFe");
                XmlNode nProt = retEvento.SelectSingleNode("infEvento/nProt");
                // DateTime.Parse uses the current culture. If dhRegEvento carries a UTC offset,
                // the value is converted to local time, so the printed hour follows the machine's
                // time zone.
                DateTime dhEmi = DateTime.Parse(retEvento.SelectSingleNode("infEvento/dhRegEvento").InnerText);

                // BarcodeLib encodes the access key as Code 128 without a text label, in a 300x60
                // image. An empty or missing chNFe fails here.
                Image bmBarra = Barcode.DoEncode(TYPE.CODE128, chNFe.InnerText, false, 300, 60);
                ifBarra.DrawImage(page.Graphics, bmBarra, System.Drawing.Imaging.ImageFormat.Bmp);
                // The bitmap is only needed for this single draw, so it is released straight away.
                bmBarra.Dispose();

                lfLegenda1.DrawString(page.Graphics, "Chave de acesso NF-e" );
                lfProtocolo1.DrawString(page.Graphics, Comum.FormataChaveAcesso(chNFe.InnerText));

                lfLegenda2.DrawString(page.Graphics, "Protocolo de autorização de uso CC-e" );
                // Protocol number and registration time share one line, separated by a space.
                lfProtocolo2.DrawString(page.Graphics, nProt.InnerText + " " + dhEmi.ToString("dd/MM/yyyy HH:mm:ss"));
                #endregion
            }
        }

        private void ImprimeDadosNFe(Page page, XmlNodeWrapper infNFe)
        {
            // A 20-high full-width row holds three captioned boxes for number, issue date and
            // series.
            using (Frame fDadosNFe = Frame.AddToParent(page, page.ScaleW(100), 20))
            {
                fDadosNFe.Spacing = new XSize(5, 5);
                // The widths of 33, 34 and 33 add up to 100, so the three boxes fill the row; the
                // middle box takes the leftover 1%.
                TextboxFrame tbNF = TextboxFrame.AddToParent(fDadosNFe, fDadosNFe.ScaleW(33), fDadosNFe.ScaleH(100), PdfAlignments.Center);
                TextboxFrame tbEmi = TextboxFrame.AddToParent(fDadosNFe, fDadosNFe.ScaleW(34), fDadosNFe.ScaleH(100), PdfAlignments.Center);
                TextboxFrame tbSerie = TextboxFrame.AddToParent(fDadosNFe, fDadosNFe.ScaleW(33), fDadosNFe.ScaleH(100), PdfAlignments.Center);

                tbNF.DrawRectangle(page.Graphics, this.Borda, "Nota fiscal", this.FonteNormal);
                tbEmi.DrawRectangle(page.Graphics, this.Borda, "Emissão", this.FonteNormal);
                tbSerie.DrawRectangle(page.Graphics, this.Borda, "Série", this.FonteNormal);

                XmlNode nNF = infNFe.SelectSingleNode("ide/nNF");
                // dhEmi is preferred, and dEmi is used when it is absent. A date-only dEmi parses
                // to midnight, so the box then shows 00:00:00 as the time.
                XmlNode dhEmi = infNFe.SelectSingleNode("ide/dhEmi") ?? infNFe.SelectSingleNode("ide/dEmi");
                XmlNode serie = infNFe.SelectSingleNode("ide/serie");
                DateTime dEmi = DateTime.Parse(dhEmi.InnerText);

                tbNF.DrawString(page.Graphics, nNF.InnerText);
                tbEmi.DrawString(page.Graphics, dEmi.ToString("dd/MM/yyyy HH:mm:ss"));
                tbSerie.DrawString(page.Graphics, serie.InnerText);
            }
        }

        private void ImprimeDadosDestinatario(Page page, XmlNodeWrapper infNFe)
        {
            // Height 33 fits the 8 point legend row, 20 point boxes and the 5 point vertical
            // spacing between rows.
            using (Frame fDest = Frame.AddToParent(page, page.ScaleW(100), 33))
            {
                fDest.Spacing = new XSize(5, 5);

                // The 8-high legend is indented 15 points by its left padding so the caption sits
                // inside the section rather than on the edge.
                LabelFrame lfLegenda = LabelFrame.AddToParent(fDest, fDest.ScaleW(100), 8, this.FonteSubtitulo);
                lfLegenda.Padding = new XRect(15, 0, 0, 0);

                TextboxFrame tbNome = TextboxFrame.AddToParent(fDest, fDest.ScaleW(80), 20);
                TextboxFrame tbCnpj = TextboxFrame.AddToParent(fDest, fDest.ScaleW(20), 20);

                lfLegenda.DrawString(page.Graphics, "Destinatário");
                tbNome.DrawRectangle(page.Graphics, this.Borda, "Razão social", this.FonteNormal);
                tbCnpj.DrawRectangle(page.Graphics, this.Borda, "CNPJ / CPF", this.FonteNormal);

                XmlNode xNome = infNFe.SelectSingleNode("dest/xNome");
                XmlNode cnpj = infNFe.SelectSingleNode("dest/CNPJ");
                XmlNode cpf = infNFe.SelectSingleNode("dest/CPF");

                tbNome.DrawString(page.Graphics, xNome.InnerText);
                // A CNPJ takes priority over a CPF. If the recipient has neither, the box keeps
                // only its caption.
                if (cnpj != null)
                    tbCnpj.DrawString(page.Graphics, Comum.FormataCnpj(cnpj.InnerText));
                else if (cpf != null)
                    tbCnpj.DrawString(page.Graphics, Comum.FormataCpf(cpf.InnerText));

            }
        }

        private void ImprimeDadosEvento(Page page, XmlNodeWrapper evento, XmlNodeWrapper retEvento)
        {
            // Height 188 fits the 8-point legend, the 20-point row of boxes and the 150-point
            // correction box, plus two 5-point gaps: 8 + 20 + 150 + 10 = 188.
            using (Frame fEvento = Frame.AddToParent(page, page.ScaleW(100), 188))
            {
                fEvento.Spacing = new XSize(5, 5);

                LabelFrame lfLegenda = LabelFrame.AddToParent(fEvento, fEvento.ScaleW(100), 8, this.FonteSubtitulo);
                lfLegenda.Padding = new XRect(15, 0, 0, 0);

                // The widths of 15 + 15 + 15 + 15 + 40 add up to 100, so these five boxes fill one
                // row; the full-width correction box follows below them.
                TextboxFrame tbTipo = TextboxFrame.AddToParent(fEvento, fEvento.ScaleW(15), 20, PdfAlignments.Center);
                TextboxFrame tbSeq = TextboxFrame.AddToParent(fEvento, fEvento.ScaleW(15), 20, PdfAlignments.Center);
                TextboxFrame tbVer = TextboxFrame.AddToParent(fEvento, fEvento.ScaleW(15), 20, PdfAlignments.Center);
                TextboxFrame tbOrg = TextboxFrame.AddToParent(fEvento, fEvento.ScaleW(15), 20, PdfAlignments.Center);
                TextboxFrame tbSituacao = TextboxFrame.AddToParent(fEvento, fEvento.ScaleW(40), 20);
                TextboxFrame tbCorrecao = TextboxFrame.AddToParent(fEvento, fEvento.ScaleW(100), 150, PdfAlignments.TopLeft);

                lfLegenda.DrawString(page.Graphics, "Evento");
                tbTipo.DrawRectangle(page.Graphics, this.Borda, "Tipo", this.FonteNormal);
                tbSeq.DrawRectangle(page.Graphics, this.Borda, "Sequencial", this.FonteNormal);
                tbVer.DrawRectangle(page.Graphics, this.Borda, "Versão", this.FonteNormal);
                tbOrg.DrawRectangle(page.Graphics, this.Borda, "Órgao", this.FonteNormal);
                tbSituacao.DrawRectangle(page.Graphics, this.Borda, "Situação", this.FonteNormal);
                tbCorrecao.DrawRectangle(page.Graphics, this.Borda, "Correção", this.FonteNormal);

                XmlNode tpEvento = evento.SelectSingleNode("infEvento/tpEvento");
                XmlNode nSeqEvento = evento.SelectSingleNode("infEvento/nSeqEvento");
                XmlNode verEvento = evento.SelectSingleNode("infEvento/verEvento");
                XmlNode cOrgao = evento.SelectSingleNode("infEvento/cOrgao");
                // The status text is the only field here taken from the return; type, sequence,
                // version, agency and correction all come from the event request.
                XmlNode xMotivo = retEvento.SelectSingleNode("infEvento/xMotivo");
                XmlNode xCorrecao = evento.SelectSingleNode("infEvento/detEvento/xCorrecao");

                tbTipo.DrawString(page.Graphics, tpEvento.InnerText);
                tbSeq.DrawString(page.Graphics, nSeqEvento.InnerText);
                tbVer.DrawString(page.Graphics, verEvento.InnerText);
                tbOrg.DrawString(page.Graphics, cOrgao.InnerText);
                tbSituacao.DrawString(page.Graphics, xMotivo.InnerText);
                // The correction text is top-left aligned in the 150-high box, so a long
                // correction starts at the top and grows downward within it.
                tbCorrecao.DrawString(page.Graphics, xCorrecao.InnerText);
            }
        }

        private void ImprimeCondicoesUso(Page page)
        {
            // The conditions block is fixed text that does not depend on either XML file. It is
            // 100 high and the last section on the page.
            using (Frame fCondUso = Frame.AddToParent(page, page.ScaleW(100), 100))
            {
                string cond = "Condições de uso da Carta de Correção" + Environment.NewLine +
                    "A Carta de Correção é disciplinada pelo parágrafo 1º-A do art. 7º do Convenio S/N, de 15 de dezembro de 1970 e pode ser utilizada para regularização de erro ocorrido na emissão de documento fiscal, desde que o erro não esteja relacionado com:" + Environment.NewLine +
                    "I - As variáveis que determinam o valor do imposto tais como: base de cálculo, alíquota, diferença de preço, quantidade, valor da operação ou da prestação." + Environment.NewLine +
                    "II - A correção de dados cadastrais que implique mudança do remetente ou do destinatário." + Environment.NewLine +
                    "III - A data de emissão ou de saída.";
                LabelFrame lfCondUso = LabelFrame.AddToParent(fCondUso, fCondUso.ScaleW(100), fCondUso.ScaleH(100), PdfAlignments.TopLeft);
                lfCondUso.DrawString(page.Graphics, cond);

            }
        }
        #endregion
    }
}

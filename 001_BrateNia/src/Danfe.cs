/*
 * Builds a DANFE-style PDF for an NF-e read from an XML file. The constructor loads the infNFe and
 * infProt elements and turns each det element into grid rows. GeraPdf then adds TotalPaginas
 * pages, and ImprimePagina calls the Imprime methods in a fixed order that adds frames to each
 * page one after another. Page 1 carries the receipt stub, recipient, invoices, tax totals,
 * carrier and additional-data blocks, while every page repeats the issuer, header, authorization
 * block and product grid. The Produtos list is the shared state: paging counts its rows, including
 * continuation rows for long descriptions, and each page draws the slice that IndexProdutosPagina
 * points to.
 */
using System;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using BrateNia.PdfHelper;
using BarcodeLib;
using ImageFormat = System.Drawing.Imaging.ImageFormat;
using PdfSharp.Drawing.Layout;

using XFontStyle = PdfSharp.Drawing.XFontStyleEx;
namespace BrateNia
{
    /// <summary>
    /// Holds the parsed XML nodes and the prepared product rows for one file; GeraPdf renders them
    /// into a new document.
    /// </summary>
    class Danfe
    {
        /// <summary>
        /// Shared by all instances. When it is true and the first duplicate value in cobr/dup is
        /// above zero, the receipt stub adds the wording about collection slips.
        /// </summary>
        public static bool FaturamentoBoleto = false;

        /// <summary>
        /// 8 pt regular and bold faces used for most labels and values; FonteA is also set as the
        /// document font in GeraPdf.
        /// </summary>
        XFont FonteA = new XFont("Tahoma", 8, XFontStyle.Regular);
        XFont FonteB = new XFont("Tahoma", 8, XFontStyle.Bold);

        /// <summary>
        /// 7 pt faces used by the receipt stub and the authorization block.
        /// </summary>
        XFont FonteC = new XFont("Tahoma", 7, XFontStyle.Regular);
        XFont FonteD = new XFont("Tahoma", 7, XFontStyle.Bold);

        /// <summary>
        /// 6 pt faces: FonteF for the two title lines of the header block, and FonteE for the
        /// footer line and the additional-data text.
        /// </summary>
        XFont FonteE = new XFont("Tahoma", 6, XFontStyle.Regular);
        XFont FonteF = new XFont("Tahoma", 6, XFontStyle.Bold);

        /// <summary>
        /// Hairline pen (0.1 pt) used for every box border.
        /// </summary>
        XPen Borda = new XPen(XColors.Black, 0.1);

        #region Instance Variables

        /// <summary>
        /// Wrappers around infNFe and infProt. infProt is empty when the file has no
        /// protNFe/infProt, and ImprimeDadosAutorizacao checks for that before reading it.
        /// </summary>
        private XmlNodeWrapper infNFe;
        private XmlNodeWrapper infProt;

        /// <summary>
        /// Grid rows in print order: one ProdutoGrade per det, each followed by its
        /// DescricaoProdutoGrade continuation rows. TotalPaginas and the per-page slices count
        /// these rows, not det elements.
        /// </summary>
        private List<ItemGrade> Produtos = new List<ItemGrade>();

        #endregion // Instance Variables

        #region Constants

        /// <summary>
        /// Row slots on page 1 and on each later page. Page 1 holds fewer because it also carries
        /// the stub, recipient, totals and carrier blocks. ImprimeFrameProdutos sizes the grid
        /// frame from the same constants, so changing one changes both paging and frame height.
        /// </summary>
        private const int ItensPorPagina1 = 20;
        private const int ItensPorPagina2 = 68;

        #endregion // Constants


        /// <summary>
        /// Loads and parses everything up front, so the file must exist and be readable here;
        /// drawing happens later in GeraPdf.
        /// </summary>
        public Danfe(string xml)
        {
            CarregaXml(xml);
        }
        #region Properties

        /// <summary>
        /// String passed to ImageFrame.DrawImage for the logo. Its Length is read, so it must be
        /// set before GeraPdf; an empty string skips the logo.
        /// </summary>
        public string Logotipo { get; set; }
        /// <summary>
        /// Set by GeraPdf to the finished document; null until GeraPdf has run.
        /// </summary>
        public PdfDocument Pdf { get; private set; }

        private int TotalPaginas
        {
            get
            {
                // Page 1 takes up to 20 rows and each later page takes 68. For example, 20 rows
                // gives 1 page; 21 gives ceil(1/68)+1 = 2; 88 gives ceil(68/68)+1 = 2; 89 gives 3.
                if (Produtos.Count <= Danfe.ItensPorPagina1)
                    return 1;
                else
                    return (int)(Math.Ceiling((double)(Produtos.Count - Danfe.ItensPorPagina1) / (double)Danfe.ItensPorPagina2)) + 1;
            }
        }        

        /// <summary>
        /// Returns the index in Produtos of the first row for a 1-based page number. Page 2 starts
        /// at 0*68+20 = 20 and page 3 at 1*68+20 = 88, which matches the split TotalPaginas
        /// assumes.
        /// </summary>
        public int IndexProdutosPagina(int pagina)
        {
            if (pagina == 1)
                return 0;
            else
                return ((pagina - 1) - 1) * Danfe.ItensPorPagina2 + Danfe.ItensPorPagina1;
        }
        
        #endregion // Properties

        #region Methods

        /// <summary>
        /// Creates the document with 20 pt margins and 5 pt spacing, adds TotalPaginas pages
        /// through ImprimePagina, and stores the result in Pdf. Each call builds a new document
        /// from the rows already loaded.
        /// </summary>
        public PdfDocument GeraPdf()
        {
            Document doc = new Document();
            doc.Font = FonteA;
            doc.Margin = new XRect(20, 20, 20, 20);
            doc.Spacing = new XSize(5, 5);
            doc.SharpDocument.Info.Title = "DANFE";

            // The page number is not passed in; ImprimePagina reads it from the Page that
            // doc.AddPage returns, so pages must be added strictly in order.
            for (int i = 1; i <= TotalPaginas; i++)
                ImprimePagina(doc);

            Pdf = doc.SharpDocument;
            return Pdf;
        }

        /// <summary>
        /// XmlDocument.Load(string) treats its argument as a file path or URI, so xml names the
        /// file rather than holding its text.
        /// </summary>
        public void CarregaXml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(xml);

            XmlNodeWrapper wrapper = new XmlNodeWrapper(doc.DocumentElement);
            // First looks for NFe/infNFe under the root element, which fits files whose root wraps
            // NFe and protNFe. When that wrapper is empty, it retries with the absolute path
            // /NFe/infNFe for files whose root is NFe itself.
            infNFe = new XmlNodeWrapper(wrapper.SelectSingleNode("NFe/infNFe"));
            if (infNFe.Empty)
                infNFe = new XmlNodeWrapper(wrapper.SelectSingleNode("/NFe/infNFe"));

			// Protocol data is only looked up under the root. With no match, infProt stays empty
			// and the authorization block is left blank.
			infProt = new XmlNodeWrapper(wrapper.SelectSingleNode("protNFe/infProt"));

            // Must run after infNFe is set. It appends to Produtos, so calling CarregaXml again on
            // the same instance adds to the rows already there.
            this.CarregaProdutosServicos(infNFe);
        }

        /// <summary>
        /// Walks every det element in document order and appends the one or more rows that
        /// ItensPorTagXml builds for it.
        /// </summary>
        private void CarregaProdutosServicos(XmlNodeWrapper infNFe)
        {
            foreach (XmlNode xmlDet in infNFe.SelectNodes("det"))
            {
                foreach (ItemGrade prod in ProdutoGrade.ItensPorTagXml(new XmlNodeWrapper(xmlDet)))
                    this.Produtos.Add(prod);
            }
        }

        /// <summary>
        /// Draws one page. The Imprime calls add frames to the page in sequence, and the widths in
        /// each run add up to the full width (40+20+40, then 33+33+34), so reordering the calls
        /// moves blocks around. Blocks guarded by PageNum == 1 appear only on the first page.
        /// </summary>
        private Page ImprimePagina(Document doc)
        {
            Page page = doc.AddPage();

            if (page.PageNum == 1)
                ImprimeCanhoto(page);
            ImprimeDadosEmitente(page);
            ImprimeCabecalhoDanfe(page);
            ImprimeDadosAutorizacao(page);

            if (page.PageNum == 1)
            {
                ImprimeNaturezaOperacao(page);
                ImprimeFrameInscricaoEstadual(page);
                ImprimeFrameInscricaoEstadualSt(page);
                ImprimeFrameCnpj(page);
                ImprimeFrameDestinatario(page);
                ImprimeFrameFaturas(page);
                ImprimeFrameTotais(page);
                ImprimeFrameTransportador(page);
            }

            // The grid height depends on the page number, so pages after the first use most of the
            // page for rows.
            ImprimeFrameProdutos(page);

            if (page.PageNum == 1)
                ImprimeFrameDadosAdicionais(page);

            // Weldevio
            LabelFrame.AddToParent(page, page.ScaleW(100), 10, FonteE, PdfAlignments.TopRight).DrawString(page.Graphics, "WeldeVio - (00)5555-0100");
            return page;
        }

        /// <summary>
        /// Draws the receipt stub across the full width, 35 pt high. It holds a bordered box titled
        /// with the issuer name (cut to 42 characters), a line with issue date, total and recipient
        /// name (cut to 40), blank fields for the receiver, and the NF-e number and series at the
        /// right. The title ends with a comma instead of a period when the boleto wording continues
        /// it.
        /// </summary>
        void ImprimeCanhoto(Page page)
        {
            // Only the first duplicate's value is read; the node must exist and its value must be
            // above zero to turn on the boleto wording.
            XmlNode vencimento = infNFe.SelectSingleNode("cobr/dup/vDup");
            double valorTotal = 0;
            if (vencimento != null)
                valorTotal = double.Parse(vencimento.InnerText);

            bool faturamentoBoleto = false;
            if (Danfe.FaturamentoBoleto && valorTotal > 0)
                faturamentoBoleto = true;

            Frame frame = page.AddFrame(page.ScaleW(100), 35);
            XmlNode nomeEmit = infNFe.SelectSingleNode("emit/xNome");
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, frame.BoxRect(), FonteC, 
                "Recebemos de " + nomeEmit.InnerText.Substring(0, Math.Min(nomeEmit.InnerText.Length, 42)) +
                " os produtos e/ou serviços constantes desta nota fiscal eletrônica indicada ao lado" + 
                (faturamentoBoleto ? "," : "."));


            // Uses dhEmi when present and falls back to dEmi.
            DateTime dataEmissao = DateTime.Parse((infNFe.SelectSingleNode("ide/dhEmi") ?? infNFe.SelectSingleNode("ide/dEmi")).InnerText);
            double valorTotalNota = double.Parse(infNFe.SelectSingleNode("total/ICMSTot/vNF").InnerText, CultureInfo.InvariantCulture);
            XmlNode nomeDest = infNFe.SelectSingleNode("dest/xNome");

            XTextFormatter tf = new XTextFormatter(page.Graphics);
            // XTextFormatter is used instead of a plain DrawString so that this long line can wrap
            // within the given width.
            tf.DrawString(
                (faturamentoBoleto ? "juntamente com seus boletos de cobrança  -  " : String.Empty) +
                "Emissão: " + dataEmissao.ToString("dd/MM/yyyy") +
                "  -  Valor total: " + valorTotalNota.ToString("###,##0.00") +
                "  -  Destinatário: " + nomeDest.InnerText.Substring(0, Math.Min(nomeDest.InnerText.Length, 40)),
                FonteC, XBrushes.Black, new XRect(frame.BoxRect().X + 12, frame.BoxRect().Y + 8, (frame.BoxRect().Width - frame.BoxRect().X) - 12 - 40, 0));
            page.Graphics.DrawString("Data recebimento: _____/_____/_____ Identificação: __________________ Assinatura recebedor: ____________________________", FonteC, XBrushes.Black, frame.BoxPoint(8, 28));

            // The format pads the number and inserts a literal dot. For example, 1234 prints as
            // 001.234 and 1234567 as 1234.567, because extra digits go before the first
            // placeholder.
            long nota = long.Parse(infNFe.SelectSingleNode("ide/nNF").InnerText);
            XmlNode serie = infNFe.SelectSingleNode("ide/serie");

            // X offset for the right-hand NF-e, number and series labels, which are stacked 12 pt
            // apart.
            double tamDireita = frame.BoxRect().Width - 30;
 			PdfSharpExtension.DrawString(page.Graphics, " NF-e ", FonteA, XBrushes.Black, XBrushes.White, new XPoint(tamDireita, frame.BoxRect().Y + 4));
			PdfSharpExtension.DrawString(page.Graphics, "Nº " + nota.ToString("000\\.000"), FonteB, XBrushes.Black, XBrushes.White, new XPoint(tamDireita - 10, frame.BoxRect().Y + 16));
			PdfSharpExtension.DrawString(page.Graphics, "SÉRIE: " + serie.InnerText, FonteB, XBrushes.Black, XBrushes.White, new XPoint(tamDireita - 10, frame.BoxRect().Y + 28));
        }

        /// <summary>
        /// Draws the issuer block, 40 percent wide and 80 pt high with 5 pt padding. It holds the
        /// bold name, the logo in a 90 x 50 frame, and the address lines in the remaining width.
        /// The using block disposes the frame when drawing ends.
        /// </summary>
        void ImprimeDadosEmitente(Page page)
        {
			using (Frame frame = new Frame(page, page.ScaleW(40), 80))
			{
				frame.Padding = new XRect(5, 5, 5, 5);
				frame.DrawRectangle(page.Graphics, Borda);

				XmlNodeWrapper emit = new XmlNodeWrapper(infNFe.SelectSingleNode("emit"));

				XmlNode nome = emit.SelectSingleNode("xNome");
				XmlNode logradouro = emit.SelectSingleNode("enderEmit/xLgr");
				XmlNode numero = emit.SelectSingleNode("enderEmit/nro");
				XmlNode complemento = emit.SelectSingleNode("enderEmit/xCpl");
				LabelFrame.AddToParent(frame, frame.ScaleW(100), 15, FonteB).DrawString(page.Graphics, nome.InnerText);

				Frame frameImg = new Frame(frame, 90, 50);
				// The address frame takes the width left after the 90 pt logo frame, so the two
				// frames share the row.
				Frame frameEnd = new Frame(frame, frame.ScaleW(100) - 90, 65);

				//Desenho da Logo da Empresa
				ImageFrame img = ImageFrame.AddToParent(frameImg, frameImg.ScaleW(100), frameImg.ScaleH(100));
				// The logo is drawn only for a non-empty Logotipo; the image frame is added either
				// way, so the address column keeps its place.
				if (Logotipo.Length > 0) {
					img.DrawImage(page.Graphics, Logotipo);
				}

				// nro and xCpl are optional and become empty strings. xLgr, xBairro, xMun, UF and
				// CEP are read without null checks and must be present.
				LabelFrame.AddToParent(frameEnd, frameEnd.ScaleW(100), 20).DrawString(page.Graphics, Comum.MontaEndereco(logradouro.InnerText, numero == null ? string.Empty : numero.InnerText, complemento == null ? string.Empty : complemento.InnerText));
				LabelFrame linhaBairro = LabelFrame.AddToParent(frameEnd, frameEnd.ScaleW(100), 10);
				XmlNode bairro = emit.SelectSingleNode("enderEmit/xBairro");
				linhaBairro.DrawString(page.Graphics, bairro.InnerText);
				LabelFrame linhaMunicipioUf = LabelFrame.AddToParent(frameEnd, frameEnd.ScaleW(100), 10);
				XmlNode municipio = emit.SelectSingleNode("enderEmit/xMun");
				XmlNode uf = emit.SelectSingleNode("enderEmit/UF");
				linhaMunicipioUf.DrawString(page.Graphics, municipio.InnerText + " - " + uf.InnerText);
				LabelFrame linhaCep = LabelFrame.AddToParent(frameEnd, frameEnd.ScaleW(100), 10);
				XmlNode cep = emit.SelectSingleNode("enderEmit/CEP");
				linhaCep.DrawString(page.Graphics, "CEP " + Comum.FormataCep(cep.InnerText));
				LabelFrame linhaFone = LabelFrame.AddToParent(frameEnd, frameEnd.ScaleW(100), 10);
				// The phone line frame is always added, but text is drawn only when fone exists.
				XmlNode fone = emit.SelectSingleNode("enderEmit/fone");
				if (fone != null)
					linhaFone.DrawString(page.Graphics, "Fone " + Comum.FormataTelefone(fone.InnerText));
			}
        }

        /// <summary>
        /// Draws the header block, 20 percent wide. It holds two title lines, the entry/exit box,
        /// the number in 000.000.000 form, the series and the FOLHA n de total line. Each line is
        /// placed by moving y down from 10 pt below the top.
        /// </summary>
        void ImprimeCabecalhoDanfe(Page page)
        {
            Frame frame = page.AddFrame(page.ScaleW(20), 80);
            page.Graphics.DrawRectangle(Borda, frame.BoxRect());

            long nota = long.Parse(infNFe.SelectSingleNode("ide/nNF").InnerText);
            XmlNode serie = infNFe.SelectSingleNode("ide/serie");


            // The entry/exit digit comes from the first det's CFOP only: a first digit of 5 or
            // more gives 1, and anything lower gives 0. For example, 5102 prints 1 and 1102 prints
            // 0.
            XmlNode naturezaOperacao = infNFe.SelectSingleNode("det/prod/CFOP");
            int destNatOp = 0;
            if (int.Parse(naturezaOperacao.InnerText.Substring(0, 1)) >= 5)
                destNatOp = 1;

            double y = frame.BoxRect().Y + 10;
            page.Graphics.DrawString("DANFE - DOCUMENTO AUXILIAR", FonteF, XBrushes.Black, new XPoint(frame.BoxRect().X + 4, y));
            y += 8;
            page.Graphics.DrawString("DA NOTA FISCAL ELETRÔNICA", FonteF, XBrushes.Black, new XPoint(frame.BoxRect().X + 4, y));
            y += 12;
            // The small box at x+70 holds the digit, which is drawn 5 pt below the ENTRADA
            // baseline so it sits between the two option lines.
            page.Graphics.DrawRectangle(Borda, new XRect(frame.BoxRect().X + 70, y - 8, 30, 20));
            page.Graphics.DrawString(destNatOp.ToString(), FonteA, XBrushes.Black, new XPoint(frame.BoxRect().X + 82, y + 5));

            page.Graphics.DrawString("0 - ENTRADA", FonteA, XBrushes.Black, new XPoint(frame.BoxRect().X + 5, y));
            y += 10;
            page.Graphics.DrawString("1 - SAÍDA", FonteA, XBrushes.Black, new XPoint(frame.BoxRect().X + 5, y));
            // For example, 1234 prints as Nº 000.001.234.
            y += 15; page.Graphics.DrawString("Nº " + nota.ToString("000\\.000\\.000"), FonteB, XBrushes.Black, new XPoint(frame.BoxRect().X + 5, y));
            y += 10; page.Graphics.DrawString("SÉRIE: " + serie.InnerText, FonteA, XBrushes.Black, new XPoint(frame.BoxRect().X + 5, y));
            // TotalPaginas is recomputed from Produtos, which does not change while pages are
            // drawn.
            y += 10; page.Graphics.DrawString("FOLHA " + page.PageNum + " de " + TotalPaginas, FonteA, XBrushes.Black, new XPoint(frame.BoxRect().X + 5, y));
            y += 10;
        }

        /// <summary>
        /// Draws the authorization block, 40 percent wide. It holds a Code 128 barcode of the
        /// access key, the formatted key, the lookup notice, and the protocol number with its
        /// receipt time. When infProt is empty, only the border is drawn.
        /// </summary>
        void ImprimeDadosAutorizacao(Page page)
        {
            Frame frame = page.AddFrame(page.ScaleW(40), 80);
            page.Graphics.DrawRectangle(Borda, frame.BoxRect());

            if (!infProt.Empty)
            {
                XmlNode chNFe = infProt.SelectSingleNode("chNFe");
                XmlNode nProt = infProt.SelectSingleNode("nProt");
                DateTime dhRecbto = DateTime.Parse(infProt.SelectSingleNode("dhRecbto").InnerText);

                // BarcodeLib renders a 300 x 60 System.Drawing image of chNFe without a label. It
                // is written as BMP into a memory stream so that PdfSharp can load it, then
                // stretched to the frame width minus 8 and 40 pt high.
                System.Drawing.Image codigoBarras = Barcode.DoEncode(TYPE.CODE128, chNFe.InnerText, false, 300, 60);
                MemoryStream stream = new MemoryStream();
                codigoBarras.Save(stream, ImageFormat.Bmp);
                XImage ximgCodigoBarras = XImage.FromStream(stream);
                page.Graphics.DrawImage(ximgCodigoBarras, new XRect(frame.BoxRect().X + 4, frame.BoxRect().Y + 5, frame.BoxRect().Width - 8, 40));
                // The XImage is disposed only after DrawImage, and before the stream it was read
                // from.
                ximgCodigoBarras.Dispose();
                stream.Dispose();
                codigoBarras.Dispose();

                double y = frame.BoxRect().Y + 55;
                page.Graphics.DrawString(Comum.FormataChaveAcesso(chNFe.InnerText), FonteC, XBrushes.Black, new XPoint(frame.BoxRect().X + 15, y));
                y += 10;
                page.Graphics.DrawString("Consulta de autenticidade no site www.nfe.fazenda.gov.br", FonteC, XBrushes.Black, new XPoint(frame.BoxRect().X + 15, y));
                y += 10;
                page.Graphics.DrawString("Protocolo autorização: " + nProt.InnerText + " - " + dhRecbto.ToString("dd/MM/yy HH:mm:ss"), FonteC, XBrushes.Black, new XPoint(frame.BoxRect().X + 15, y));
                y += 10;
            }
        }

        /// <summary>
        /// Draws a full-width row with the first det's CFOP followed by natOp. For example, CFOP
        /// 5102 and natOp Venda give 5102 - Venda.
        /// </summary>
        void ImprimeNaturezaOperacao(Page page)
        {
            Frame frame = page.AddFrame(page.ScaleW(100), 20);
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, frame.BoxRect(), FonteA, "Natureza da operação");

            XmlNode natOp = infNFe.SelectSingleNode("ide/natOp");
            XmlNode cFop = infNFe.SelectSingleNode("det/prod/CFOP");
            page.Graphics.DrawString(cFop.InnerText + " - " + natOp.InnerText, FonteA, XBrushes.Black, frame.BoxPoint(5, 15));
        }

        /// <summary>
        /// Draws the issuer's IE centred across the box, on a baseline 15 pt below the top, using a
        /// zero-height rectangle with BaseLineCenter.
        /// </summary>
        void ImprimeFrameInscricaoEstadual(Page page)
        {
            Frame frame = page.AddFrame(page.ScaleW(33), 20);
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, frame.BoxRect(), FonteA, "Inscrição estadual");

            XmlNode ie = infNFe.SelectSingleNode("emit/IE");
            page.Graphics.DrawString(ie.InnerText, FonteA, XBrushes.Black, new XRect(frame.BoxRect().X, frame.BoxRect().Y + 15, frame.BoxRect().Width, 0), XStringFormats.BaseLineCenter);
        }

        /// <summary>
        /// Only the label is drawn; the box keeps the 33+33+34 row aligned.
        /// </summary>
        void ImprimeFrameInscricaoEstadualSt(Page page)
        {
            Frame frame = page.AddFrame(page.ScaleW(33), 20);
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, frame.BoxRect(), FonteA, "Inscrição estadual subst.tributário");
        }

        /// <summary>
        /// Draws the issuer CNPJ, formatted by Comum.FormataCnpj and centred the same way as the
        /// IE.
        /// </summary>
        void ImprimeFrameCnpj(Page page)
        {
            Frame frame = page.AddFrame(page.ScaleW(34), 20);
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, frame.BoxRect(), FonteA, "CNPJ");
            
            XmlNode cnpj = infNFe.SelectSingleNode("emit/CNPJ");
            page.Graphics.DrawString(Comum.FormataCnpj(cnpj.InnerText), FonteA, XBrushes.Black, new XRect(frame.BoxRect().X, frame.BoxRect().Y + 15, frame.BoxRect().Width, 0), XStringFormats.BaseLineCenter);
        }

        /// <summary>
        /// Draws the recipient block. It has an 8 pt title row, then an 85 percent frame with a 3 x
        /// 3 grid (66/17/17 percent columns), and a 15 percent frame with the emission date, exit
        /// date and exit time. Three 20 pt rows with 4 pt spacing fit in each 69 pt frame. All
        /// boxes are drawn before any text, so the labels appear even when a value is missing.
        /// </summary>
        void ImprimeFrameDestinatario(Page page)
        {
            Frame frame = page.AddFrame(page.ScaleW(100), 8);
            page.Graphics.DrawString("Destinatário / Remetente", FonteB, XBrushes.Black, frame.BoxPoint(15, 8));

            Frame framePrimeirasColunas = page.AddFrame(page.ScaleW(85), 69);

            framePrimeirasColunas.Spacing = new XSize(0, 4);
            TextboxFrame linha1Coluna1 = TextboxFrame.AddToParent(framePrimeirasColunas, framePrimeirasColunas.ScaleW(66), 20);
            TextboxFrame linha1Coluna2 = TextboxFrame.AddToParent(framePrimeirasColunas, framePrimeirasColunas.ScaleW(17), 20);
            TextboxFrame linha1Coluna3 = TextboxFrame.AddToParent(framePrimeirasColunas, framePrimeirasColunas.ScaleW(17), 20);
            TextboxFrame linha2Coluna1 = TextboxFrame.AddToParent(framePrimeirasColunas, framePrimeirasColunas.ScaleW(66), 20);
            TextboxFrame linha2Coluna2 = TextboxFrame.AddToParent(framePrimeirasColunas, framePrimeirasColunas.ScaleW(17), 20);
            TextboxFrame linha2Coluna3 = TextboxFrame.AddToParent(framePrimeirasColunas, framePrimeirasColunas.ScaleW(17), 20);
            TextboxFrame linha3Coluna1 = TextboxFrame.AddToParent(framePrimeirasColunas, framePrimeirasColunas.ScaleW(66), 20);
            TextboxFrame linha3Coluna2 = TextboxFrame.AddToParent(framePrimeirasColunas, framePrimeirasColunas.ScaleW(17), 20);
            TextboxFrame linha3Coluna3 = TextboxFrame.AddToParent(framePrimeirasColunas, framePrimeirasColunas.ScaleW(17), 20);

            Frame frameSegundasColunas = page.AddFrame(page.ScaleW(15), 69);
            frameSegundasColunas.Spacing = new XSize(0, 4);
            TextboxFrame linha1 = TextboxFrame.AddToParent(frameSegundasColunas, frameSegundasColunas.ScaleW(100), 20);
            TextboxFrame linha2 = TextboxFrame.AddToParent(frameSegundasColunas, frameSegundasColunas.ScaleW(100), 20);
            TextboxFrame linha3 = TextboxFrame.AddToParent(frameSegundasColunas, frameSegundasColunas.ScaleW(100), 20);

            XmlNode destCnpj = infNFe.SelectSingleNode("dest/CNPJ");
            XmlNode destCpf = infNFe.SelectSingleNode("dest/CPF");
            linha1Coluna1.DrawRectangle(page.Graphics, Borda, "Razão social", FonteA);
            // The label depends on which identifier exists: CNPJ when dest/CNPJ is present,
            // otherwise CPF, even when neither is present.
            linha1Coluna2.DrawRectangle(page.Graphics, Borda, destCnpj != null ? "CNPJ" : "CPF", FonteA);
            linha1Coluna3.DrawRectangle(page.Graphics, Borda, "Inscrição estadual", FonteA);
            linha2Coluna1.DrawRectangle(page.Graphics, Borda, "Endereço", FonteA);
            linha2Coluna2.DrawRectangle(page.Graphics, Borda, "Bairro", FonteA);
            linha2Coluna3.DrawRectangle(page.Graphics, Borda, "CEP", FonteA);
            linha3Coluna1.DrawRectangle(page.Graphics, Borda, "Município", FonteA);
            linha3Coluna2.DrawRectangle(page.Graphics, Borda, "Telefone", FonteA);
            linha3Coluna3.DrawRectangle(page.Graphics, Borda, "UF", FonteA);
            linha1.DrawRectangle(page.Graphics, Borda, "Data emissão", FonteA);
            linha2.DrawRectangle(page.Graphics, Borda, "Data saída", FonteA);
            linha3.DrawRectangle(page.Graphics, Borda, "Hora saída", FonteA);

            XmlNode destNome = infNFe.SelectSingleNode("dest/xNome");
            linha1Coluna1.DrawText(page.Graphics, destNome.InnerText, FonteA, XStringFormats.CenterLeft);
            // When neither CNPJ nor CPF exists, the box stays empty.
            if (destCnpj != null)
                linha1Coluna2.DrawText(page.Graphics, Comum.FormataCnpj(destCnpj.InnerText), FonteA, XStringFormats.CenterLeft);
            else if (destCpf != null)
                linha1Coluna2.DrawText(page.Graphics, Comum.FormataCpf(destCpf.InnerText), FonteA, XStringFormats.CenterLeft);

            XmlNode destIe = infNFe.SelectSingleNode("dest/IE");
            if (destIe != null)
                linha1Coluna3.DrawText(page.Graphics, destIe.InnerText, FonteA, XStringFormats.CenterLeft);

            XmlNode destLogra = infNFe.SelectSingleNode("dest/enderDest/xLgr");
            XmlNode destNumero = infNFe.SelectSingleNode("dest/enderDest/nro");
            XmlNode destComplemento = infNFe.SelectSingleNode("dest/enderDest/xCpl");
            // The optional number and complement become empty strings before the address is built.
            linha2Coluna1.DrawText(page.Graphics, Comum.MontaEndereco(destLogra.InnerText, destNumero != null ? destNumero.InnerText : "", destComplemento != null ? destComplemento.InnerText : ""), FonteA, XStringFormats.CenterLeft);

            XmlNode destBairro = infNFe.SelectSingleNode("dest/enderDest/xBairro");
            linha2Coluna2.DrawText(page.Graphics, destBairro.InnerText, FonteA, XStringFormats.CenterLeft);

            XmlNode destCep = infNFe.SelectSingleNode("dest/enderDest/CEP");
            linha2Coluna3.DrawText(page.Graphics, Comum.FormataCep(destCep.InnerText), FonteA, XStringFormats.CenterLeft);

            XmlNode destMunicipio = infNFe.SelectSingleNode("dest/enderDest/xMun");
            linha3Coluna1.DrawText(page.Graphics, destMunicipio.InnerText, FonteA, XStringFormats.CenterLeft);

            XmlNode destFone = infNFe.SelectSingleNode("dest/enderDest/fone");
            if (destFone != null)
                linha3Coluna2.DrawText(page.Graphics, Comum.FormataTelefone(destFone.InnerText), FonteA, XStringFormats.CenterLeft);

            XmlNode destUf = infNFe.SelectSingleNode("dest/enderDest/UF");
            linha3Coluna3.DrawText(page.Graphics, destUf.InnerText, FonteA, XStringFormats.CenterLeft);

            // Uses the same dhEmi-then-dEmi fallback as the receipt stub.
            DateTime dtEmi = DateTime.Parse((infNFe.SelectSingleNode("ide/dhEmi") ?? infNFe.SelectSingleNode("ide/dEmi")).InnerText);
            linha1.DrawText(page.Graphics, dtEmi.ToString("dd/MM/yyyy"), FonteA, XStringFormats.Center);

            // The exit date and time both come from dhSaiEnt; without it, both boxes stay empty.
            XmlNode dtEnt = infNFe.SelectSingleNode("ide/dhSaiEnt");
            if (dtEnt != null)
            {
                linha2.DrawText(page.Graphics, DateTime.Parse(dtEnt.InnerText).ToString("dd/MM/yyyy"), FonteA, XStringFormats.Center);
                linha3.DrawText(page.Graphics, DateTime.Parse(dtEnt.InnerText).ToString("HH:mm:ss"), FonteA, XStringFormats.Center);
            }
        }

        /// <summary>
        /// Draws the invoices block: three bordered columns (34/33/33 percent, with no spacing),
        /// each listing duplicates with number, due date and value. Duplicate j goes to column j
        /// mod 3 and row j div 3. For example, five duplicates fill the columns as 0,3 | 1,4 | 2,
        /// with rows 10 pt apart starting 15 pt down.
        /// </summary>
        void ImprimeFrameFaturas(Page page)
        {
            Frame title = page.AddFrame(page.ScaleW(100), 8);
            page.Graphics.DrawString("Faturas", FonteB, XBrushes.Black, title.BoxPoint(15, 8));

            // With no cobr/dup elements, all three boxes are drawn empty.
            List<XmlNode> faturas = infNFe.SelectNodes("cobr/dup");
            
            Frame frame = page.AddFrame(page.ScaleW(100), 50);
            frame.Spacing = new XSize(0, 0);
            
            Frame frame1 = frame.AddFrame(frame.ScaleW(34), 50);
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, frame1.BoxRect(), FonteA, "Número       Vencimento       Valor");
       
            int i = 0;
            // Column one takes indices 0, 3, 6 and so on; i is the row within the column.
            for (int j = 0; j < faturas.Count; j += 3)
            {
                XmlNodeWrapper fatura = new XmlNodeWrapper(faturas[j]);
                page.Graphics.DrawString(fatura.SelectSingleNode("nDup").InnerText, FonteA, XBrushes.Black, frame1.BoxPoint(14, 15 + (i * 10)));
                DateTime dtVencimento = DateTime.Parse(fatura.SelectSingleNode("dVenc").InnerText);
                page.Graphics.DrawString(dtVencimento.ToString("dd/MM/yyyy"), FonteA, XBrushes.Black, frame1.BoxPoint(58, 15 + (i * 10)));
                // Values are parsed with the invariant culture (dot as decimal separator) and
                // printed with the current culture's separators.
                double vlrDuplicata = double.Parse(fatura.SelectSingleNode("vDup").InnerText, CultureInfo.InvariantCulture);
                page.Graphics.DrawString(vlrDuplicata.ToString("###,##0.00"), FonteA, XBrushes.Black, frame1.BoxPoint(115, 15 + (i * 10)));
                i++;
            }

            Frame frame2 = frame.AddFrame(frame.ScaleW(33), 50);
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, frame2.BoxRect(), FonteA, "Número       Vencimento       Valor");

            i = 0;
            // Column two takes indices 1, 4, 7 and so on.
            for (int j = 1; j < faturas.Count; j += 3)
            {
                XmlNodeWrapper fatura = new XmlNodeWrapper(faturas[j]);
                page.Graphics.DrawString(fatura.SelectSingleNode("nDup").InnerText, FonteA, XBrushes.Black, frame2.BoxPoint(14, 15 + (i * 10)));
                DateTime dtVencimento = DateTime.Parse(fatura.SelectSingleNode("dVenc").InnerText);
                page.Graphics.DrawString(dtVencimento.ToString("dd/MM/yyyy"), FonteA, XBrushes.Black, frame2.BoxPoint(58, 15 + (i * 10)));
                double vlrDuplicata = double.Parse(fatura.SelectSingleNode("vDup").InnerText, CultureInfo.InvariantCulture);
                page.Graphics.DrawString(vlrDuplicata.ToString("###,##0.00"), FonteA, XBrushes.Black, frame2.BoxPoint(115, 15 + (i * 10)));
                i++;
            }

            Frame frame3 = frame.AddFrame(frame.ScaleW(33), 50);

            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, frame3.BoxRect(), FonteA, "Número       Vencimento       Valor");

            i = 0;
            // Column three takes indices 2, 5, 8 and so on.
            for (int j = 2; j < faturas.Count; j += 3)
            {
                XmlNodeWrapper fatura = new XmlNodeWrapper(faturas[j]);
                page.Graphics.DrawString(fatura.SelectSingleNode("nDup").InnerText, FonteA, XBrushes.Black, frame3.BoxPoint(14, 15 + (i * 10)));
                DateTime dtVencimento = DateTime.Parse(fatura.SelectSingleNode("dVenc").InnerText);
                page.Graphics.DrawString(dtVencimento.ToString("dd/MM/yyyy"), FonteA, XBrushes.Black, frame3.BoxPoint(58, 15 + (i * 10)));
                double vlrDuplicata = double.Parse(fatura.SelectSingleNode("vDup").InnerText, CultureInfo.InvariantCulture);
                page.Graphics.DrawString(vlrDuplicata.ToString("###,##0.00"), FonteA, XBrushes.Black, frame3.BoxPoint(115, 15 + (i * 10)));
                i++;
            }
        }

        /// <summary>
        /// Draws the tax totals block from total/ICMSTot. It has a row of five columns (20 percent
        /// each) and a row of six columns (100/6 percent each), 20 pt high with 4 pt spacing. Each
        /// value is parsed with the invariant culture and right-aligned as ###,##0.00; for example,
        /// 1234.5 prints 1,234.50 under an English culture and 1.234,50 under pt-BR.
        /// </summary>
        void ImprimeFrameTotais(Page page)
        {
            Frame title = page.AddFrame(page.ScaleW(100), 8);
            page.Graphics.DrawString("Cálculo do imposto", FonteB, XBrushes.Black, title.BoxPoint(15, 8));

            Frame frame = page.AddFrame(page.ScaleW(100), 43);
            frame.Spacing = new XSize(0, 4);
            TextboxFrame linha1Coluna1 = TextboxFrame.AddToParent(frame, frame.ScaleW(20), 20);
            TextboxFrame linha1Coluna2 = TextboxFrame.AddToParent(frame, frame.ScaleW(20), 20);
            TextboxFrame linha1Coluna3 = TextboxFrame.AddToParent(frame, frame.ScaleW(20), 20);
            TextboxFrame linha1Coluna4 = TextboxFrame.AddToParent(frame, frame.ScaleW(20), 20);
            TextboxFrame linha1Coluna5 = TextboxFrame.AddToParent(frame, frame.ScaleW(20), 20);
            TextboxFrame linha2Coluna1 = TextboxFrame.AddToParent(frame, frame.ScaleW(100f/6), 20);
            TextboxFrame linha2Coluna2 = TextboxFrame.AddToParent(frame, frame.ScaleW(100f/6), 20);
            TextboxFrame linha2Coluna3 = TextboxFrame.AddToParent(frame, frame.ScaleW(100f/6), 20);
            TextboxFrame linha2Coluna4 = TextboxFrame.AddToParent(frame, frame.ScaleW(100f/6), 20);
            TextboxFrame linha2Coluna5 = TextboxFrame.AddToParent(frame, frame.ScaleW(100f/6), 20);
            TextboxFrame linha2Coluna6 = TextboxFrame.AddToParent(frame, frame.ScaleW(100f/6), 20);

            linha1Coluna1.DrawRectangle(page.Graphics, Borda, "Base de cálculo ICMS", FonteA);
            linha1Coluna2.DrawRectangle(page.Graphics, Borda, "Valor do ICMS", FonteA);
            linha1Coluna3.DrawRectangle(page.Graphics, Borda, "Base cálculo ICMS subst.", FonteA);
            linha1Coluna4.DrawRectangle(page.Graphics, Borda, "Valor do ICMS subst.", FonteA);
            linha1Coluna5.DrawRectangle(page.Graphics, Borda, "Valor total dos produtos", FonteA);
            linha2Coluna1.DrawRectangle(page.Graphics, Borda, "Valor frete", FonteA);
            linha2Coluna2.DrawRectangle(page.Graphics, Borda, "Valor seguro", FonteA);
            linha2Coluna3.DrawRectangle(page.Graphics, Borda, "Valor desconto", FonteA);
            linha2Coluna4.DrawRectangle(page.Graphics, Borda, "Desp. acessórias", FonteA);
            linha2Coluna5.DrawRectangle(page.Graphics, Borda, "Valor do IPI", FonteA);
            linha2Coluna6.DrawRectangle(page.Graphics, Borda, "Valor total da nota", FonteA);

            // All eleven ICMSTot children are read without null checks, so each must exist.
            XmlNodeWrapper totais = new XmlNodeWrapper(infNFe.SelectSingleNode("total/ICMSTot"));
            
            XmlNode baseCalcIcms = totais.SelectSingleNode("vBC");
            linha1Coluna1.DrawText(page.Graphics, double.Parse(baseCalcIcms.InnerText, CultureInfo.InvariantCulture).ToString("###,##0.00"), FonteA, XStringFormats.CenterRight);

            XmlNode valorTotalIcms = totais.SelectSingleNode("vICMS");
            linha1Coluna2.DrawText(page.Graphics, double.Parse(valorTotalIcms.InnerText, CultureInfo.InvariantCulture).ToString("###,##0.00"), FonteA, XStringFormats.CenterRight);

            XmlNode baseCalcIcmsSt = totais.SelectSingleNode("vBCST");
            linha1Coluna3.DrawText(page.Graphics, double.Parse(baseCalcIcmsSt.InnerText, CultureInfo.InvariantCulture).ToString("###,##0.00"), FonteA, XStringFormats.CenterRight);

            XmlNode valorIcmsSt = totais.SelectSingleNode("vST");
            linha1Coluna4.DrawText(page.Graphics, double.Parse(valorIcmsSt.InnerText, CultureInfo.InvariantCulture).ToString("###,##0.00"), FonteA, XStringFormats.CenterRight);

            XmlNode vlrTotalProd = totais.SelectSingleNode("vProd");
            linha1Coluna5.DrawText(page.Graphics, double.Parse(vlrTotalProd.InnerText, CultureInfo.InvariantCulture).ToString("###,##0.00"), FonteA, XStringFormats.CenterRight);

            XmlNode vlrFrete = totais.SelectSingleNode("vFrete");
            linha2Coluna1.DrawText(page.Graphics, double.Parse(vlrFrete.InnerText, CultureInfo.InvariantCulture).ToString("###,##0.00"), FonteA, XStringFormats.CenterRight);

            XmlNode vlrSeguro = totais.SelectSingleNode("vSeg");
            linha2Coluna2.DrawText(page.Graphics, double.Parse(vlrSeguro.InnerText, CultureInfo.InvariantCulture).ToString("###,##0.00"), FonteA, XStringFormats.CenterRight);

            XmlNode vlrDesconto = totais.SelectSingleNode("vDesc");
            linha2Coluna3.DrawText(page.Graphics, double.Parse(vlrDesconto.InnerText, CultureInfo.InvariantCulture).ToString("###,##0.00"), FonteA, XStringFormats.CenterRight);
            
            XmlNode vlrOutro = totais.SelectSingleNode("vOutro");
            linha2Coluna4.DrawText(page.Graphics, double.Parse(vlrOutro.InnerText, CultureInfo.InvariantCulture).ToString("###,##0.00"), FonteA, XStringFormats.CenterRight);

            XmlNode vlrIPI = totais.SelectSingleNode("vIPI");
            linha2Coluna5.DrawText(page.Graphics, double.Parse(vlrIPI.InnerText, CultureInfo.InvariantCulture).ToString("###,##0.00"), FonteA, XStringFormats.CenterRight);

            XmlNode vlrNota = totais.SelectSingleNode("vNF");
            linha2Coluna6.DrawText(page.Graphics, double.Parse(vlrNota.InnerText, CultureInfo.InvariantCulture).ToString("###,##0.00"), FonteA, XStringFormats.CenterRight);
        }

        /// <summary>
        /// Draws the carrier block: ten labelled boxes across two rows (30+20+15+15+5+15 and
        /// 45+30+10+15 percent) and a volumes row of six boxes, each 1/6 wide. Values come from
        /// transp, transporta, veicTransp and the first vol, and optional children are drawn only
        /// when present.
        /// </summary>
        void ImprimeFrameTransportador(Page page)
        {
            Frame title = page.AddFrame(page.ScaleW(100), 8);
            page.Graphics.DrawString("Transportador / Volumes transportados", FonteB, XBrushes.Black, title.BoxPoint(15, 8));

            Frame frame = Frame.AddToParent(page, page.ScaleW(100), 66);
            frame.Spacing = new XSize(0, 5);

            TextboxFrame linhaHeaderColuna1 = TextboxFrame.AddToParent(frame, frame.ScaleW(30), 20);
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, linhaHeaderColuna1.BoxRect(), FonteA, "Razão social");
            TextboxFrame linhaHeaderColuna2 = TextboxFrame.AddToParent(frame, frame.ScaleW(20), 20);
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, linhaHeaderColuna2.BoxRect(), FonteA, "Frete por conta");
            TextboxFrame linhaHeaderColuna3 = TextboxFrame.AddToParent(frame, frame.ScaleW(15), 20);
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, linhaHeaderColuna3.BoxRect(), FonteA, "Código ANTT");
            TextboxFrame linhaHeaderColuna4 = TextboxFrame.AddToParent(frame, frame.ScaleW(15), 20);
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, linhaHeaderColuna4.BoxRect(), FonteA, "Placa veículo");
            TextboxFrame linhaHeaderColuna5 = TextboxFrame.AddToParent(frame, frame.ScaleW(5), 20);
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, linhaHeaderColuna5.BoxRect(), FonteA, "UF");
            TextboxFrame linhaHeaderColuna6 = TextboxFrame.AddToParent(frame, frame.ScaleW(15), 20);
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, linhaHeaderColuna6.BoxRect(), FonteA, "CNPJ / CPF");
            TextboxFrame linhaHeaderColuna7 = TextboxFrame.AddToParent(frame, frame.ScaleW(45), 20);
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, linhaHeaderColuna7.BoxRect(), FonteA, "Endereço");
            TextboxFrame linhaHeaderColuna8 = TextboxFrame.AddToParent(frame, frame.ScaleW(30), 20);
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, linhaHeaderColuna8.BoxRect(), FonteA, "Município");
            TextboxFrame linhaHeaderColuna9 = TextboxFrame.AddToParent(frame, frame.ScaleW(10), 20);
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, linhaHeaderColuna9.BoxRect(), FonteA, "UF");
            TextboxFrame linhaHeaderColuna10 = TextboxFrame.AddToParent(frame, frame.ScaleW(15), 20);
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, linhaHeaderColuna10.BoxRect(), FonteA, "Inscrição estadual");

            // Quantity and the two weights are drawn later through the box's own DrawString, which
            // is why these three boxes are created with an alignment. The other boxes get their
            // text at BoxPoint(5, 15).
            TextboxFrame linha2Coluna1 = TextboxFrame.AddToParent(frame, frame.ScaleW(100f/6), 20, PdfAlignments.Center);
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, linha2Coluna1.BoxRect(), FonteA, "Quantidade");
            TextboxFrame linha2Coluna2 = TextboxFrame.AddToParent(frame, frame.ScaleW(100f/6), 20);
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, linha2Coluna2.BoxRect(), FonteA, "Espécie");
            TextboxFrame linha2Coluna3 = TextboxFrame.AddToParent(frame, frame.ScaleW(100f/6), 20);
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, linha2Coluna3.BoxRect(), FonteA, "Marca");
            TextboxFrame linha2Coluna4 = TextboxFrame.AddToParent(frame, frame.ScaleW(100f/6), 20);
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, linha2Coluna4.BoxRect(), FonteA, "Numeração");
            TextboxFrame linha2Coluna5 = TextboxFrame.AddToParent(frame, frame.ScaleW(100f/6), 20, PdfAlignments.CenterRight);
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, linha2Coluna5.BoxRect(), FonteA, "Peso bruto");
            TextboxFrame linha2Coluna6 = TextboxFrame.AddToParent(frame, frame.ScaleW(100f/6), 20, PdfAlignments.CenterRight);
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, linha2Coluna6.BoxRect(), FonteA, "Peso líquido");

            XmlNodeWrapper transp = new XmlNodeWrapper(infNFe.SelectSingleNode("transp"));
            if (!transp.Empty)
            {
                string modFrete = string.Empty;
                XmlNode modFreteXml = transp.SelectSingleNode("modFrete");
                // modFrete codes 0 to 4 and 9 map to fixed labels, and any other code leaves the
                // box empty. Once transp exists, modFrete is read without a null check.
                if (modFreteXml.InnerText == "0")
                    modFrete = "0. Emitente";
                else if (modFreteXml.InnerText == "1")
                    modFrete = "1. Destinatário";
                else if (modFreteXml.InnerText == "2")
                    modFrete = "2. Terceiros";
                else if (modFreteXml.InnerText == "3")
                    modFrete = "3. Emitente";
                else if (modFreteXml.InnerText == "4")
                    modFrete = "4. Destinatário";
                else if (modFreteXml.InnerText == "9")
                    modFrete = "9. Sem frete";

                page.Graphics.DrawString(modFrete, FonteA, XBrushes.Black, linhaHeaderColuna2.BoxPoint(5, 15));

                // Each sub-element is wrapped and checked with Empty before its children are read.
                XmlNodeWrapper trans = new XmlNodeWrapper(transp.SelectSingleNode("transporta"));
                if (!trans.Empty)
                {
                    XmlNode nome = trans.SelectSingleNode("xNome");
                    page.Graphics.DrawString(nome.InnerText, FonteA, XBrushes.Black, linhaHeaderColuna1.BoxPoint(5, 15));

                    XmlNode cnpj = trans.SelectSingleNode("CNPJ");
                    XmlNode cpf = trans.SelectSingleNode("CPF");
                    if (cnpj != null)
                        page.Graphics.DrawString(Comum.FormataCnpj(cnpj.InnerText), FonteA, XBrushes.Black, linhaHeaderColuna6.BoxPoint(5, 15));
                    else if (cpf != null)
                        page.Graphics.DrawString(Comum.FormataCpf(cpf.InnerText), FonteA, XBrushes.Black, linhaHeaderColuna6.BoxPoint(5, 15));

                    XmlNode ender = trans.SelectSingleNode("xEnder");
                    if (ender != null)
                        page.Graphics.DrawString(ender.InnerText, FonteA, XBrushes.Black, linhaHeaderColuna7.BoxPoint(5, 15));

                    XmlNode mun = trans.SelectSingleNode("xMun");
                    if (mun != null)
                        page.Graphics.DrawString(mun.InnerText, FonteA, XBrushes.Black, linhaHeaderColuna8.BoxPoint(5, 15));

                    XmlNode uf = trans.SelectSingleNode("UF");
                    if (uf != null)
                        page.Graphics.DrawString(uf.InnerText, FonteA, XBrushes.Black, linhaHeaderColuna9.BoxPoint(5, 15));

                    XmlNode ie = trans.SelectSingleNode("IE");
                    if (ie != null)
                        page.Graphics.DrawString(ie.InnerText, FonteA, XBrushes.Black, linhaHeaderColuna10.BoxPoint(5, 15));
                }

                XmlNodeWrapper veicTransp = new XmlNodeWrapper(transp.SelectSingleNode("veicTransp"));
                if (!veicTransp.Empty)
                {
                    XmlNode placa = veicTransp.SelectSingleNode("placa");
                    if (placa != null)
                        page.Graphics.DrawString(placa.InnerText, FonteA, XBrushes.Black, linhaHeaderColuna4.BoxPoint(5, 15));
                    XmlNode uf = veicTransp.SelectSingleNode("UF");
                    if (uf != null)
                        page.Graphics.DrawString(uf.InnerText, FonteA, XBrushes.Black, linhaHeaderColuna5.BoxPoint(5, 15));
                }

                // Only the first vol element is used.
                XmlNodeWrapper vol = new XmlNodeWrapper(transp.SelectSingleNode("vol"));
                if (!vol.Empty)
                {
                    XmlNode qVol = vol.SelectSingleNode("qVol");
                    if (qVol != null)
                    {
                        // The text must parse as an integer; a quantity of zero or less leaves the
                        // box empty.
                        long qVolL = long.Parse(qVol.InnerText);
                        if (qVolL > 0)
                            linha2Coluna1.DrawString(page.Graphics, qVolL.ToString());
                    }

                    XmlNode esp = vol.SelectSingleNode("esp");
                    if (esp != null)
                        page.Graphics.DrawString(esp.InnerText, FonteA, XBrushes.Black, linha2Coluna2.BoxPoint(5, 15));

                    XmlNode marca = vol.SelectSingleNode("marca");
                    if (marca != null)
                        page.Graphics.DrawString(marca.InnerText, FonteA, XBrushes.Black, linha2Coluna3.BoxPoint(5, 15));

                    XmlNode nVol = vol.SelectSingleNode("nVol");
                    if (nVol != null)
                        page.Graphics.DrawString(nVol.InnerText, FonteA, XBrushes.Black, linha2Coluna4.BoxPoint(5, 15));

                    XmlNode pesoL = vol.SelectSingleNode("pesoL");
                    if (pesoL != null)
                    {
                        // Weights print with three decimals (for example, 12.5 becomes 12.500) and
                        // are skipped when zero.
                        double pesoLd = double.Parse(pesoL.InnerText, CultureInfo.InvariantCulture);
                        if (pesoLd > 0)
                            linha2Coluna6.DrawString(page.Graphics, pesoLd.ToString("###,##0.000"));
                    }

                    XmlNode pesoB = vol.SelectSingleNode("pesoB");
                    if (pesoB != null)
                    {
                        double pesoBd = double.Parse(pesoB.InnerText, CultureInfo.InvariantCulture);
                        if (pesoBd > 0)
                            linha2Coluna5.DrawString(page.Graphics, pesoBd.ToString("###,##0.000"));
                    }
                }
            }
        }

        /// <summary>
        /// Draws the product grid: an 8 pt title, then an outer FrameLinhaGrade sized 15 pt plus 10
        /// pt per row slot (215 pt on page 1, 695 pt on later pages). The full-height column boxes
        /// of the outer frame give the vertical lines for every row. The header row gets its own
        /// borders, and item rows are drawn inside without borders.
        /// </summary>
        void ImprimeFrameProdutos(Page page)
        {
            Frame title = page.AddFrame(page.ScaleW(100), 8);
            page.Graphics.DrawString("Produtos / serviços", FonteB, XBrushes.Black, title.BoxPoint(15, 8));

            FrameLinhaGrade framePai = new FrameLinhaGrade(page, 15 + (page.PageNum == 1 ? Danfe.ItensPorPagina1 : Danfe.ItensPorPagina2) * 10);
			framePai.DrawRectangle(page.Graphics, Borda);

            FrameLinhaGrade frameCabecalho = new FrameLinhaGrade(framePai, 15);
			frameCabecalho.DrawRectangle(page.Graphics, Borda);

            CabecalhoGrade cabecalhoGrade = new CabecalhoGrade();
            cabecalhoGrade.PdfDraw(page.Graphics, frameCabecalho);

            int i = 0;
            // j is the page's first row in Produtos. The loop stops at the end of the list or at
            // the page's slot count; for example, page 2 with 30 rows draws Produtos[20..29].
            int j = IndexProdutosPagina(page.PageNum);
			while ((i + j) < Produtos.Count && i < (page.PageNum == 1 ? ItensPorPagina1 : ItensPorPagina2))
			{
				// The constructor adds this 10 pt row to framePai by itself.
				FrameLinhaGrade frame = new FrameLinhaGrade(framePai, 10);

				ItemGrade item = Produtos[j + i];
				item.PdfDraw(page.Graphics, frame);

				i++;
			}
        }
        
        /// <summary>
        /// Draws the additional-data block, 90 pt high: an 11 pt title and two 79 pt boxes (66/34
        /// percent). The left box gets infCpl and then infAdFisco, joined by a newline only when
        /// both exist, wrapped by XTextFormatter in 6 pt. The right box is only labelled.
        /// </summary>
        void ImprimeFrameDadosAdicionais(Page page)
        {
            Frame frameAll = page.AddFrame(page.ScaleW(100), 90);
            frameAll.Spacing = new XSize(0, 0);

            Frame title = frameAll.AddFrame(frameAll.ScaleW(100), 11);
            page.Graphics.DrawString("Dados adicionais", FonteB, XBrushes.Black, title.BoxPoint(15, 0), XStringFormats.TopLeft);

            TextboxFrame frame1 = TextboxFrame.AddToParent(frameAll, frameAll.ScaleW(66), 79);
            TextboxFrame frame2 = TextboxFrame.AddToParent(frameAll, frameAll.ScaleW(34), 79);

            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, frame1.BoxRect(), FonteA, "Informações complementares");
            PdfSharpExtension.DrawRectangle(page.Graphics, Borda, frame2.BoxRect(), FonteA, "Reservado ao fisco");

            string total = string.Empty;

            XmlNode infCpl = infNFe.SelectSingleNode("infAdic/infCpl");
            if (infCpl != null)
                total += infCpl.InnerText;

            XmlNode infAdFisco = infNFe.SelectSingleNode("infAdic/infAdFisco");
            if (infAdFisco != null)
                total += (total.Length > 0 ? Environment.NewLine : string.Empty) + infAdFisco.InnerText;

            XTextFormatter tf = new XTextFormatter(page.Graphics);
            tf.DrawString(total, FonteE, XBrushes.Black, frame1.ContentRect());
        }

        #endregion // Methods

        #region Frames

        /// <summary>
        /// One grid row of fixed-width columns (554 pt in total) inside a parent frame. It is used
        /// for the outer grid, the header and each item row; all columns share the row height and 2
        /// pt padding.
        /// </summary>
        private class FrameLinhaGrade : Frame
        {
            public Frame Codigo { get; private set; }
            public Frame Descricao { get; private set; }
            public Frame NCM { get; private set; }
            public Frame CST { get; private set; }
            public Frame CFOP { get; private set; }
            public Frame Unidade { get; private set; }
            public Frame Quantidade { get; private set; }
            public Frame Unitario { get; private set; }
            public Frame Total { get; private set; }
            public Frame BCICMS { get; private set; }
            public Frame VICMS { get; private set; }
            public Frame VIPI { get; private set; }
            public Frame AliqICMS { get; private set; }
            public Frame AliqIPI { get; private set; }

            /// <summary>
            /// Calls parent.AddFrame(this) itself, so creating an instance is enough to place it.
            /// The base size is the parent's full width and height h.
            /// </summary>
            public FrameLinhaGrade(Frame parent, double h) : base(parent.ScaleW(100), h)
            {
                parent.AddFrame(this);

                this.Spacing = new XSize(0, 0);

                XRect _padding = new XRect(2, 2, 2, 2);

				// Each column is passed to SetUpFrame with the column before it, building from
				// Codigo on the left to AliqIPI on the right. Changing one width shifts every
				// column after it.
				this.Codigo = new Frame(30, h);
				this.Codigo.Padding = _padding;
				this.SetUpFrame(this.Codigo);
				
				this.Descricao = new Frame(155, h);
				this.Descricao.Padding = _padding;
				this.SetUpFrame(this.Descricao, this.Codigo);

				this.NCM = new Frame(30, h);
				this.NCM.Padding = _padding;
				this.SetUpFrame(this.NCM, this.Descricao);

				this.CST = new Frame(16, h);
				this.CST.Padding = _padding;
				this.SetUpFrame(this.CST, this.NCM);

				this.CFOP = new Frame(17, h);
				this.CFOP.Padding = _padding;
				this.SetUpFrame(this.CFOP, this.CST);

				this.Unidade = new Frame(17, h);
				this.Unidade.Padding = _padding;
				this.SetUpFrame(this.Unidade, this.CFOP);

				this.Quantidade = new Frame(40, h);
				this.Quantidade.Padding = _padding;
				this.SetUpFrame(this.Quantidade, this.Unidade);

				this.Unitario = new Frame(45, h);
				this.Unitario.Padding = _padding;
				this.SetUpFrame(this.Unitario, this.Quantidade);

				this.Total = new Frame(45, h);
				this.Total.Padding = _padding;
				this.SetUpFrame(this.Total, this.Unitario);

				this.BCICMS = new Frame(45, h);
				this.BCICMS.Padding = _padding;
				this.SetUpFrame(this.BCICMS, this.Total);

				this.VICMS = new Frame(32, h);
				this.VICMS.Padding = _padding;
				this.SetUpFrame(this.VICMS, BCICMS);

				this.VIPI = new Frame(32, h);
				this.VIPI.Padding = _padding;
				this.SetUpFrame(this.VIPI, VICMS);

				this.AliqICMS = new Frame(25, h);
				this.AliqICMS.Padding = _padding;
				this.SetUpFrame(this.AliqICMS, VIPI);

				this.AliqIPI = new Frame(25, h);
				this.AliqIPI.Padding = _padding;
				this.SetUpFrame(this.AliqIPI, AliqICMS);
			}

			/// <summary>
			/// Borders only the fourteen column boxes, not the row frame itself.
			/// </summary>
			public void DrawRectangle(XGraphics gfx, XPen borda)
            {
				gfx.DrawRectangle(borda, this.Codigo.BoxRect());
				gfx.DrawRectangle(borda, this.Descricao.BoxRect());
				gfx.DrawRectangle(borda, this.NCM.BoxRect());
				gfx.DrawRectangle(borda, this.CST.BoxRect());
				gfx.DrawRectangle(borda, this.CFOP.BoxRect());
				gfx.DrawRectangle(borda, this.Unidade.BoxRect());
				gfx.DrawRectangle(borda, this.Quantidade.BoxRect());
				gfx.DrawRectangle(borda, this.Unitario.BoxRect());
				gfx.DrawRectangle(borda, this.Total.BoxRect());
				gfx.DrawRectangle(borda, this.BCICMS.BoxRect());
				gfx.DrawRectangle(borda, this.VICMS.BoxRect());
				gfx.DrawRectangle(borda, this.VIPI.BoxRect());
				gfx.DrawRectangle(borda, this.AliqICMS.BoxRect());
				gfx.DrawRectangle(borda, this.AliqIPI.BoxRect());
			}
        }

        #endregion // Frames

        #region Produtos

        /// <summary>
        /// Common base for everything drawn in a grid row, so header, product and continuation rows
        /// can share the Produtos list and be drawn the same way.
        /// </summary>
        private abstract class ItemGrade
        {
            public abstract void PdfDraw(XGraphics gfx, FrameLinhaGrade grade);
        }

        /// <summary>
        /// Column titles in 6 pt bold Courier New on a 10 pt baseline. The narrow columns use
        /// smaller x offsets so their titles fit.
        /// </summary>
        private class CabecalhoGrade : ItemGrade
        {
            XFont Fonte = new XFont("Courier New", 6, XFontStyle.Bold);

            public override void PdfDraw(XGraphics gfx, FrameLinhaGrade grade)
            {
                gfx.DrawString("Código", Fonte, XBrushes.Black, grade.Codigo.BoxPoint(5, 10));
                gfx.DrawString("Descrição do produto", Fonte, XBrushes.Black, grade.Descricao.BoxPoint(5, 10));
                gfx.DrawString("NCM/SH", Fonte, XBrushes.Black, grade.NCM.BoxPoint(5, 10));
                gfx.DrawString("CST", Fonte, XBrushes.Black, grade.CST.BoxPoint(2, 10));
                gfx.DrawString("CFOP", Fonte, XBrushes.Black, grade.CFOP.BoxPoint(1, 10));
                gfx.DrawString("Un.", Fonte, XBrushes.Black, grade.Unidade.BoxPoint(5, 10));
                gfx.DrawString("Qtde", Fonte, XBrushes.Black, grade.Quantidade.BoxPoint(5, 10));
                gfx.DrawString("Vl.unit.", Fonte, XBrushes.Black, grade.Unitario.BoxPoint(5, 10));
                gfx.DrawString("Vl.total", Fonte, XBrushes.Black, grade.Total.BoxPoint(5, 10));
                gfx.DrawString("BC.ICMS", Fonte, XBrushes.Black, grade.BCICMS.BoxPoint(5, 10));
                gfx.DrawString("Vl.ICMS", Fonte, XBrushes.Black, grade.VICMS.BoxPoint(2, 10));
                gfx.DrawString("Vl.IPI", Fonte, XBrushes.Black, grade.VIPI.BoxPoint(5, 10));
                gfx.DrawString("ICMS", Fonte, XBrushes.Black, grade.AliqICMS.BoxPoint(4, 10));
                gfx.DrawString("IPI", Fonte, XBrushes.Black, grade.AliqIPI.BoxPoint(6, 10));
            }
        }

        /// <summary>
        /// Values from one det, parsed once at load time. Numeric fields that are absent stay 0,
        /// and PdfDraw leaves their boxes empty.
        /// </summary>
        private class ProdutoGrade : ItemGrade
        {
            public string Codigo;
            public string Descricao;
            public string NCM;

            public string CST;
            public string CFOP;
            public string Unidade;
            public double Quantidade;
            /// <summary>
            /// decimal rather than double, so that GetDecimalCount sees the digits exactly as
            /// parsed.
            /// </summary>
            public decimal ValorUnitario;
            public double ValorTotal;
            public double BaseCalculoIcms;
            public double ValorIcms;
			public double ValorIpi;
			public double AliquotaIcms;
			public double AliquotaIpi;

            XFont Fonte = new XFont("Courier New", 6);

			/// <summary>
			/// Instances are created only by ItensPorTagXml.
			/// </summary>
			private ProdutoGrade() { }

			/// <summary>
			/// Builds the rows for one det: a ProdutoGrade with the first 41 characters of the
			/// description (xProd, plus infAdProd when present), followed by a
			/// DescricaoProdutoGrade for each further 41-character slice. cProd, NCM, CFOP, uCom,
			/// qCom, vUnCom and vProd are required; the tax fields are optional.
			/// </summary>
			public static List<ItemGrade> ItensPorTagXml(XmlNodeWrapper det)
			{
				string prodDescricao = det.SelectSingleNode("prod/xProd").InnerText;
				XmlNode infAdProd = det.SelectSingleNode("infAdProd");
				if (infAdProd != null)
					prodDescricao += " " + infAdProd.InnerText;

				List<ItemGrade> lst = new List<ItemGrade>();
				ProdutoGrade prodGrade = new ProdutoGrade();
				prodGrade.Codigo = det.SelectSingleNode("prod/cProd").InnerText;
				prodGrade.Descricao = prodDescricao.Substring(0, Math.Min(prodDescricao.Length, 41));
				prodGrade.NCM = det.SelectSingleNode("prod/NCM").InnerText;


				// The * step matches whichever ICMS group element is present, and CSOSN is used
				// when CST is missing. The stored code is orig followed by that code; for example,
				// orig 0 and CST 00 give 000. Without both parts, it stays empty.
				XmlNode orig = det.SelectSingleNode("imposto/ICMS/*/orig");
				XmlNode cst = det.SelectSingleNode("imposto/ICMS/*/CST");
				if (cst == null)
					cst = det.SelectSingleNode("imposto/ICMS/*/CSOSN");
				
				prodGrade.CST = string.Empty;
				if (orig != null && cst != null)
					prodGrade.CST = orig.InnerText + cst.InnerText;
				
				prodGrade.CFOP = det.SelectSingleNode("prod/CFOP").InnerText;

				prodGrade.Unidade = det.SelectSingleNode("prod/uCom").InnerText;

				prodGrade.Quantidade = double.Parse(det.SelectSingleNode("prod/qCom").InnerText, CultureInfo.InvariantCulture);

				prodGrade.ValorUnitario = decimal.Parse(det.SelectSingleNode("prod/vUnCom").InnerText, CultureInfo.InvariantCulture);

				prodGrade.ValorTotal = double.Parse(det.SelectSingleNode("prod/vProd").InnerText, CultureInfo.InvariantCulture);
				
				XmlNode vBC = det.SelectSingleNode("imposto/ICMS/*/vBC");
				if (vBC != null)
					prodGrade.BaseCalculoIcms = double.Parse(vBC.InnerText, CultureInfo.InvariantCulture);

				XmlNode vIcms = det.SelectSingleNode("imposto/ICMS/*/vICMS");
				if (vIcms != null)
					prodGrade.ValorIcms = double.Parse(vIcms.InnerText, CultureInfo.InvariantCulture);

                // vIPI and pIPI are looked up directly under IPI first, then under IPITrib.
                XmlNode vIpi = det.SelectSingleNode("imposto/IPI/vIPI");
                if (vIpi == null)
                    vIpi = det.SelectSingleNode("imposto/IPI/IPITrib/vIPI");
				if (vIpi != null)
					prodGrade.ValorIpi = double.Parse(vIpi.InnerText, CultureInfo.InvariantCulture);
				
				XmlNode pIcms = det.SelectSingleNode("imposto/ICMS/*/pICMS");
                if (pIcms != null)
                    prodGrade.AliquotaIcms = double.Parse(pIcms.InnerText, CultureInfo.InvariantCulture);

                XmlNode pIpi = det.SelectSingleNode("imposto/IPI/pIPI");
                if (pIpi == null)
                    pIpi = det.SelectSingleNode("imposto/IPI/IPITrib/pIPI");
                if (pIpi != null)
                    prodGrade.AliquotaIpi = double.Parse(pIpi.InnerText, CultureInfo.InvariantCulture);

				lst.Add(prodGrade);

				// Dependendo do tamanho da descrição, a mesma será quebrada em linhas, e cada uma ocupará uma linha independente
				if (prodDescricao.Length > 41)
				{
					// Slice k starts at k*41, is at most 41 characters long, and is trimmed. A
					// 100-character description gives the first 41 characters on the product row,
					// then 41 characters from index 41, then the last 18 from index 82: three grid
					// rows in all.
					for (int k = 1; prodDescricao.Length > k * 41; k++)
					{
						int lastWordIndex = k * 41;
						DescricaoProdutoGrade descProdGrade = new DescricaoProdutoGrade(prodDescricao.Substring(lastWordIndex, Math.Min(prodDescricao.Length - lastWordIndex, 41)).Trim());
						lst.Add(descProdGrade);
					}
				}
				
				return lst;
			}

			/// <summary>
			/// Counts significant decimal places in the invariant string, ignoring trailing zeros:
			/// 12.3400 gives 2, 0.125 gives 3, and 5 gives 0.
			/// </summary>
			private int GetDecimalCount(decimal num)
			{
				string texto = num.ToString(CultureInfo.InvariantCulture);

				int pos = texto.IndexOf('.');
				if (pos == -1)
					return 0;

				for (int i = texto.Length - 1; i > pos; i--)
				{
					if (texto[i] != '0')
						return i - pos;
				}

				return 0;
			}

			/// <summary>
			/// Fills each column of the row frame. Quantity always shows three decimals. The unit
			/// price format depends on its decimal count: up to 2 uses ###,##0.00, 3 or 4 uses
			/// ###,##0.0000 (0.125 prints 0.1250), and more than 4 uses six decimals without
			/// grouping.
			/// </summary>
			public override void PdfDraw(XGraphics gfx, FrameLinhaGrade grade)
			{
				grade.Codigo.DrawText(gfx, Codigo, Fonte, XStringFormats.Center);
				grade.Descricao.DrawText(gfx, Descricao, Fonte, XStringFormats.CenterLeft);
				grade.NCM.DrawText(gfx, NCM, Fonte, XStringFormats.Center);
				grade.CST.DrawText(gfx, CST, Fonte, XStringFormats.Center);
				grade.CFOP.DrawText(gfx, CFOP, Fonte, XStringFormats.Center);
				grade.Unidade.DrawText(gfx, Unidade, Fonte, XStringFormats.Center);
				grade.Quantidade.DrawText(gfx, Quantidade.ToString("###,##0.000"), Fonte, XStringFormats.CenterRight);

				int decimais = GetDecimalCount(ValorUnitario);

				string formato = "###,##0.00";
				if (decimais > 4)
					formato = "#####0.000000";
				else if (decimais > 2)
					formato = "###,##0.0000";

				grade.Unitario.DrawText(gfx, ValorUnitario.ToString(formato), Fonte, XStringFormats.CenterRight);
				grade.Total.DrawText(gfx, ValorTotal.ToString("###,##0.00"), Fonte, XStringFormats.CenterRight);

				// Tax values and rates are shown only when above zero.
				if (BaseCalculoIcms > 0)
					grade.BCICMS.DrawText(gfx, BaseCalculoIcms.ToString("###,##0.00"), Fonte, XStringFormats.CenterRight);

				if (ValorIcms > 0)
					grade.VICMS.DrawText(gfx, ValorIcms.ToString("###,##0.00"), Fonte, XStringFormats.CenterRight);

				if (ValorIpi > 0)
					grade.VIPI.DrawText(gfx, ValorIpi.ToString("###,##0.00"), Fonte, XStringFormats.CenterRight);

				// The backslash makes % a literal character, so the rate is not multiplied by 100;
				// 18 prints as 18.00%.
				if (AliquotaIcms > 0)
					grade.AliqICMS.DrawText(gfx, AliquotaIcms.ToString(@"#0.00\%"), Fonte, XStringFormats.Center);

				if (AliquotaIpi > 0)
					grade.AliqIPI.DrawText(gfx, AliquotaIpi.ToString(@"#0.00\%"), Fonte, XStringFormats.Center);
			}
		}

        /// <summary>
        /// Continuation row for a long description. It fills only the description column but still
        /// takes a row slot in paging.
        /// </summary>
        private class DescricaoProdutoGrade : ItemGrade
        {
            public string Descricao { get; private set; }

            XFont Fonte = new XFont("Courier New", 6);

            public DescricaoProdutoGrade(string descricao)
            {
                this.Descricao = descricao;
            }
            public override void PdfDraw(XGraphics gfx, FrameLinhaGrade grade)
            {
                grade.Descricao.DrawText(gfx, Descricao, Fonte, XStringFormats.CenterLeft);
            }
        }

        #endregion // Produtos
    }
}

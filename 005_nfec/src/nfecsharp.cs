using System;
using System.Collections.Generic;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using System.Net;
using System.Text;
using System.Web.Services;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using System.IO;

namespace nfec
{
    /// <summary>
    /// Exposed to COM with an automatically generated dual interface under the ProgID
    /// nfec.nfecsharp, so COM clients create it by that name through the public parameterless
    /// constructor.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("nfec.nfecsharp")]
    public class nfecsharp : Infecsharp
    {
        /// <summary>
        /// Native DANFE printer from nfedel.dll, called with stdcall and with both strings
        /// marshalled as ANSI char pointers; the managed bool parameter is marshalled as a 4-byte
        /// Win32 BOOL by default.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("nfedel.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        static extern bool ImprimeDanfe(String pathXML, String pathPDF, int tipoImp, bool formSeguranca);

        /// <summary>
        /// Holds the error list built by the latest ValidarArquivoXMLNew call; that method resets
        /// it to null on entry, so a caller sees either null or the entries read in that call.
        /// </summary>
        private List<nfeErro> pListaErros = null;

        /// <summary>
        /// Name of the subkey under HKEY_CURRENT_USER that holds the configuration, and also the
        /// name of the subfolder under the base path in which arquivos, lotes and retornos are
        /// expected.
        /// </summary>
        private String _chaveRegistro = "";

        /// <summary>
        /// Can be changed between calls; every later call then reads another registry subkey and
        /// writes into another folder tree, since nothing else is cached on the instance.
        /// </summary>
        public String ChaveRegistro
        {
            set { _chaveRegistro = value; }
            get { return _chaveRegistro; }
        }

        /// <summary>
        /// The default configuration lives in the "nfe" subkey; COM activation uses this
        /// constructor.
        /// </summary>
        public nfecsharp()
        {
            _chaveRegistro = "nfe";
        }
        /// <summary>
        /// Lets one process keep several configurations apart, each with its own registry subkey
        /// and folder tree.
        /// </summary>
        public nfecsharp(String chaveReg)
        {
            _chaveRegistro = chaveReg;
        }

        /// <summary>
        /// Writes one invoice as XML text line by line from positional string arrays and returns
        /// "NFe" followed by the access key. Each array index maps to a fixed tag, so callers must
        /// fill every index the method reads (ide up to 16, emit up to 14, dest up to 20, total up
        /// to 18, transp up to 14, cobr up to 5, infAdic up to 1); an empty string is the usual
        /// signal to omit an optional group.
        /// </summary>
        public String GeraNFe(String[] ide, String[] emit, String[] dest, String[,] detProd,
                              String[] total, String[] transp, String[] cobr, String[] infAdic, Boolean assinar)
        {

            // Opened writable although only read here; if the subkey does not exist OpenSubKey
            // returns null and the first GetValue call throws a NullReferenceException before any
            // file is created.
            RegistryKey chaveNFe = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);

            // Key inputs come partly from the registry (state, CNPJ) and partly from ide: ide[7]
            // emission date, ide[4] model, ide[5] series, ide[6] number, ide[11] emission type,
            // ide[1] numeric code. The same ide[1] is written as cNF below, so tag and key stay
            // consistent.
            String chaveAcessoNFe = "NFe" + ChaveAcessoNFe(util.CodUFIBGE(chaveNFe.GetValue("UnidadeFederada").ToString()).ToString(),
                ide[7], chaveNFe.GetValue("CNPJ").ToString(), Convert.ToInt32(ide[4]), Convert.ToInt32(ide[5]),
                Convert.ToInt32(ide[6]), Convert.ToInt32(ide[11]), Convert.ToInt32(ide[1]));

            // An empty PathPrincipal falls back to the executable folder; for key K the file is
            // base\ChaveRegistro\arquivos\NFeK.xml, and the arquivos folder must already exist or
            // the StreamWriter below throws.
            String pathArquivo = (chaveNFe.GetValue("PathPrincipal").ToString() == string.Empty ? System.Windows.Forms.Application.StartupPath : chaveNFe.GetValue("PathPrincipal").ToString())
                 + "\\" + ChaveRegistro + "\\arquivos\\" + chaveAcessoNFe + ".xml";

            // Opened with append set to false, so a rerun for the same key overwrites the previous
            // file; it is created before the try block, so a failure here propagates without the
            // message box.
            StreamWriter arqNFe = new StreamWriter(pathArquivo, false);

            try
            {

                arqNFe.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                // Elements are emitted in a fixed order and nesting; moving any of these WriteLine
                // calls changes the element order of the resulting document.
                arqNFe.WriteLine("<NFe xmlns =\"http://www.portalfiscal.inf.br/nfe\" >");
                // The Id attribute is "NFe" plus the key, and the "infNFe" tag name is what
                // AssinarArquivoXML receives later to locate the element to sign.
                arqNFe.WriteLine("<infNFe Id=\"" + chaveAcessoNFe + "\" versao=\"" + chaveNFe.GetValue("VerProc") + "\">");
                arqNFe.WriteLine("\t\t<ide>");
                arqNFe.WriteLine("\t\t <cUF>" + util.CodUFIBGE(chaveNFe.GetValue("UnidadeFederada").ToString()).ToString() + "</cUF>");
                // The numeric code is zero-padded to eight digits, e.g. ide[1] "1234" becomes
                // 00001234; a non-numeric value makes Convert.ToInt32 throw a FormatException
                // here.
                arqNFe.WriteLine("\t\t\t<cNF>" + String.Format("{0:D8}", Convert.ToInt32(ide[1])) + "</cNF>");
                arqNFe.WriteLine("\t\t\t<natOp>" + util.LimpaTexto(ide[2]) + "</natOp>");
                arqNFe.WriteLine("\t\t\t<indPag>" + ide[3] + "</indPag>");
                arqNFe.WriteLine("\t\t\t<mod>" + ide[4] + "</mod>");
                arqNFe.WriteLine("\t\t\t<serie>" + ide[5] + "</serie>");
                arqNFe.WriteLine("\t\t\t<nNF>" + ide[6] + "</nNF>");
                arqNFe.WriteLine("\t\t\t<dEmi>" + ide[7] + "</dEmi>");
                arqNFe.WriteLine("\t\t\t<dSaiEnt>" + ide[8] + "</dSaiEnt>");
                arqNFe.WriteLine("\t\t\t<hSaiEnt>" + ide[14] + "</hSaiEnt>");
                arqNFe.WriteLine("\t\t\t<tpNF>" + ide[9] + "</tpNF>");
                arqNFe.WriteLine("\t\t\t<cMunFG>" + ide[10] + "</cMunFG>");

                /*** NF de Devolução ***/
                if (ide[13] != string.Empty)
                {
                    // The reference block is written only when ide[13] carries the referenced key;
                    // with an empty ide[13] no NFref appears at all.
                    arqNFe.WriteLine("<NFref>");
                    arqNFe.WriteLine("<refNFe>" + ide[13] + "</refNFe>");
                    arqNFe.WriteLine("</NFref>");
                }

                // tpImp comes from the TipoDanfe registry value, not from ide, so every invoice
                // from one configuration uses the same print type.
                arqNFe.WriteLine("\t\t\t<tpImp>" + chaveNFe.GetValue("TipoDanfe").ToString() + "</tpImp>");
                arqNFe.WriteLine("\t\t\t<tpEmis>" + ide[11] + "</tpEmis>");
                // The key string is "NFe" (three characters) plus 43 digits plus the check digit,
                // so index 46 is the check digit, e.g. for "NFe" + 43 digits + "7" this writes 7.
                // This relies on the state code giving two digits and the CNPJ giving 14, which
                // make the 43-digit body.
                arqNFe.WriteLine("\t\t\t<cDV>" + chaveAcessoNFe[46] + "</cDV>");

                // tpAmb comes from the Ambiente registry value, the same value used by the event
                // and inutilization documents.
                arqNFe.WriteLine("\t\t\t<tpAmb>" + chaveNFe.GetValue("Ambiente") + "</tpAmb>");

                arqNFe.WriteLine("\t\t\t<finNFe>" + ide[12] + "</finNFe>");
                // procEmi is fixed at 0 for every invoice this method produces.
                arqNFe.WriteLine("\t\t\t<procEmi>0</procEmi>");
                arqNFe.WriteLine("\t\t\t<verProc>" + chaveNFe.GetValue("VerProc").ToString() + "</verProc>");
                // data e justificativa de contingência
                if (ide[15] != string.Empty)
                    arqNFe.WriteLine("      <dhCont>" + ide[15] + "</dhCont>");
                // Contingency date and justification are independent: either can be written
                // without the other, and only xJust is trimmed.
                if (ide[16] != string.Empty)
                    arqNFe.WriteLine("      <xJust>" + ide[16].Trim() + "</xJust>");
                arqNFe.WriteLine("\t\t</ide>");
                arqNFe.WriteLine("\t\t<emit>");
                // The emitter CNPJ is taken from the registry, the same source used for the access
                // key, rather than from the emit array.
                arqNFe.WriteLine("\t\t\t<CNPJ>" + util.LimpaTexto(chaveNFe.GetValue("CNPJ").ToString()) + "</CNPJ>");
                // Names and address parts are cleaned by util.LimpaTexto and then cut by
                // util.CortaTexto with 60 as the length argument; xFant only goes through
                // CortaTexto.
                arqNFe.WriteLine("\t\t\t<xNome>" + util.CortaTexto(util.LimpaTexto(emit[0]), 60) + "</xNome>");
                arqNFe.WriteLine("\t\t\t<xFant>" + util.CortaTexto(emit[1], 60) + "</xFant>");
                arqNFe.WriteLine("\t\t\t\t<enderEmit>");

                #region CAMPOS OPCIONAIS COMPLEMENTO
                arqNFe.WriteLine("\t\t\t\t\t<xLgr>" + util.CortaTexto(util.LimpaTexto(emit[2]), 60) + "</xLgr>");

                // An empty street number is written as 0 so the nro element is never empty.
                if (emit[3] == String.Empty)
                    arqNFe.WriteLine("\t\t\t\t\t<nro>0</nro>");
                else
                    arqNFe.WriteLine("\t\t\t\t\t<nro>" + emit[3] + "</nro>");

                // xCpl is omitted when emit[4] is empty and otherwise written as given, without
                // cleaning or cutting.
                if (emit[4] != String.Empty)
                    arqNFe.WriteLine("\t\t\t\t\t<xCpl>" + emit[4] + "</xCpl>");
                arqNFe.WriteLine("\t\t\t\t\t<xBairro>" + util.CortaTexto(util.LimpaTexto(emit[5]), 60) + "</xBairro>");
                arqNFe.WriteLine("\t\t\t\t\t<cMun>" + emit[6] + "</cMun>");
                arqNFe.WriteLine("\t\t\t\t\t<xMun>" + util.CortaTexto(util.LimpaTexto(emit[7]), 60) + "</xMun>");
                // The emitter state comes from the same UnidadeFederada registry value that
                // produced cUF.
                arqNFe.WriteLine("\t\t\t\t\t<UF>" + chaveNFe.GetValue("UnidadeFederada") + "</UF>");
                // The postal code is cleaned, then every space is removed, e.g. "01310 100" loses
                // its space before writing.
                arqNFe.WriteLine("\t\t\t\t\t<CEP>" + util.LimpaTexto(emit[8]).Replace(" ", String.Empty).Trim() + "</CEP>");
                // Country code and name are fixed for the emitter; only the recipient takes them
                // from its array.
                arqNFe.WriteLine("\t\t\t\t\t<cPais>1058</cPais>");
                arqNFe.WriteLine("\t\t\t\t\t<xPais>BRASIL</xPais>");
                // The phone is written only when emit[9] is not empty; it goes through
                // util.CortaTextoEsquerda with 10 as the length argument and then loses its
                // spaces.
                if (emit[9] != String.Empty)
                    arqNFe.WriteLine("\t\t\t\t\t<fone>" + util.CortaTextoEsquerda(util.LimpaTexto(emit[9]), 10).Replace(" ", String.Empty) + "</fone>");
                #endregion
                arqNFe.WriteLine("\t\t\t\t</enderEmit>");
                // IE is always written, cleaned and without spaces; an empty emit[10] yields an
                // empty IE element.
                arqNFe.WriteLine("\t\t\t<IE>" + util.LimpaTexto(emit[10]).Replace(" ", String.Empty) + "</IE>");

                #region CAMPOS DE PREENCHIMENTO OPCIONAL
                // IEST appears only when emit[13] has a value.
                if (emit[13] != String.Empty)
                    arqNFe.WriteLine("\t\t\t<IEST>" + util.LimpaTexto(emit[13]) + "</IEST>");

                // IM and CNAE are written as a pair gated only on emit[11], so a given IM also
                // writes CNAE even if emit[12] is empty.
                if (emit[11] != string.Empty)
                {
                    arqNFe.WriteLine("\t\t\t<IM>" + util.LimpaTexto(emit[11]).Replace(" ", String.Empty) + "</IM>");
                    arqNFe.WriteLine("\t\t\t<CNAE>" + util.LimpaTexto(emit[12]).Replace(" ", String.Empty) + "</CNAE>");
                }
                #endregion

                // CRT is always written after the optional fields, from emit[14].
                arqNFe.WriteLine("\t\t\t<CRT>" + util.LimpaTexto(emit[14]) + "</CRT>");
                arqNFe.WriteLine("\t\t</emit>");
                arqNFe.WriteLine("\t\t<dest>");
                // The document type is chosen by the cleaned length: more than 11 characters gives
                // CNPJ, e.g. 14 digits, and 11 or fewer gives CPF; an empty dest[0] writes an
                // empty CNPJ element.
                if (dest[0] == String.Empty)
                    arqNFe.WriteLine("\t\t\t<CNPJ></CNPJ>");
                else
                {
                    if (util.LimpaTexto(dest[0]).Length > 11)
                        arqNFe.WriteLine("\t\t\t<CNPJ>" + util.LimpaTexto(dest[0]) + "</CNPJ>");
                    else
                        arqNFe.WriteLine("\t\t\t<CPF>" + util.LimpaTexto(dest[0]) + "</CPF>");
                }
                // The recipient name and address lines are cleaned and cut with 60 as the length
                // argument, like the emitter's.
                arqNFe.WriteLine("\t\t\t<xNome>" + util.CortaTexto(util.LimpaTexto(dest[1]), 60) + "</xNome>");
                arqNFe.WriteLine("\t\t\t\t<enderDest>");
                arqNFe.WriteLine("\t\t\t\t\t<xLgr>" + util.CortaTexto(util.LimpaTexto(dest[2]), 60) + "</xLgr>");
                // As for the emitter, an empty number becomes 0.
                if (dest[3] == String.Empty)
                    arqNFe.WriteLine("\t\t\t\t\t<nro>0</nro>");
                else
                    arqNFe.WriteLine("\t\t\t\t\t<nro>" + dest[3] + "</nro>");
                // The complement test trims first, so a value of only spaces omits xCpl.
                if (dest[4].Trim() != String.Empty)
                    arqNFe.WriteLine("\t\t\t\t\t<xCpl>" + util.CortaTexto(util.LimpaTexto(dest[4]), 60) + "</xCpl>");
                arqNFe.WriteLine("\t\t\t\t\t<xBairro>" + util.CortaTexto(util.LimpaTexto(dest[5]), 60) + "</xBairro>");
                // Municipality code and name, state, country code and country name are copied from
                // dest without cleaning.
                arqNFe.WriteLine("\t\t\t\t\t<cMun>" + dest[6] + "</cMun>");
                arqNFe.WriteLine("\t\t\t\t\t<xMun>" + dest[7] + "</xMun>");
                arqNFe.WriteLine("\t\t\t\t\t<UF>" + dest[8] + "</UF>");
                // The recipient postal code is cleaned, trimmed and stripped of spaces.
                arqNFe.WriteLine("\t\t\t\t\t<CEP>" + util.LimpaTexto(dest[9]).Trim().Replace(" ", String.Empty) + "</CEP>");
                arqNFe.WriteLine("\t\t\t\t\t<cPais>" + dest[10] + "</cPais>");
                arqNFe.WriteLine("\t\t\t\t\t<xPais>" + dest[11] + "</xPais>");
                // The phone test runs on the cleaned value, so input that cleaning reduces to
                // nothing omits the element.
                if (util.LimpaTexto(dest[12]) != String.Empty)
                    arqNFe.WriteLine("\t\t\t\t\t<fone>" + util.CortaTextoEsquerda(util.LimpaTexto(dest[12]), 10).Replace(" ", String.Empty) + "</fone>");
                arqNFe.WriteLine("\t\t\t\t</enderDest>");
                // IE is always present for the recipient with spaces removed; dest[13] must not be
                // null or Replace throws.
                arqNFe.WriteLine("\t\t\t<IE>" + dest[13].Replace(" ", String.Empty) + "</IE>");
                // ISUF is written only when dest[14] is non-empty, with spaces removed.
                if (dest[14] != String.Empty)
                    arqNFe.WriteLine("\t\t\t<ISUF>" + dest[14].Replace(" ", String.Empty) + "</ISUF>");

                // The email sits at index 20, after the export (15, 16) and purchase (17, 18, 19)
                // slots used at the end of the document, and is cut with 60 as the length
                // argument.
                if (dest[20] != String.Empty)
                    arqNFe.WriteLine("\t\t\t<email>" + util.CortaTexto(dest[20], 60) + "</email>");

                arqNFe.WriteLine("\t\t</dest>");

                /* --> Detalhes dos Produtos/Serviços */
                for (int i = 0; i < detProd.GetLength(0); i++)
                {

                    // One det block per row of detProd; nItem is 1-based, so row 0 becomes item 1.
                    // Every row must have at least 77 columns because column 76 is always read,
                    // and rows using CSOSN 101, 201 or 900 also need columns 80 and 81.
                    arqNFe.WriteLine("\t\t<det nItem=\"" + (i + 1) + "\">");
                    arqNFe.WriteLine("\t\t\t<prod>");
                    arqNFe.WriteLine("\t\t\t\t<cProd>" + detProd[i, 0] + "</cProd>");

                    // A GTIN is kept only if its length is 8, 12, 13 or 14; e.g. a 13-digit code
                    // is written, while an 11-digit or empty code writes an empty cEAN element.
                    if (detProd[i, 1].Length == 8 || detProd[i, 1].Length == 12 || detProd[i, 1].Length == 13 || detProd[i, 1].Length == 14)
                        arqNFe.WriteLine("\t\t\t\t<cEAN>" + detProd[i, 1] + "</cEAN>");
                    else
                        arqNFe.WriteLine("\t\t\t\t<cEAN></cEAN>");
                    // The description is cleaned, cut with 120 as the length argument and then
                    // trimmed, so trailing spaces left by the cut are dropped.
                    arqNFe.WriteLine("\t\t\t\t<xProd>" + util.CortaTexto(util.LimpaTexto(detProd[i, 2]), 120).Trim() + "</xProd>");
                    // NCM is cut with 8 as the length argument after cleaning.
                    arqNFe.WriteLine("\t\t\t\t<NCM>" + util.CortaTexto(util.LimpaTexto(detProd[i, 3]), 8) + "</NCM>");

                    // EXTIPI is written only when column 4 has a value.
                    if (detProd[i, 4] != string.Empty)
                        arqNFe.WriteLine("\t\t\t\t<EXTIPI>" + detProd[i, 4] + "</EXTIPI>");

                    arqNFe.WriteLine("\t\t\t\t<CFOP>" + detProd[i, 5] + "</CFOP>");
                    arqNFe.WriteLine("\t\t\t\t<uCom>" + detProd[i, 6] + "</uCom>");
                    // qCom is written exactly as supplied, while vUnCom and vProd below go through
                    // util.FormataValor with precision arguments 4 and 2.
                    arqNFe.WriteLine("\t\t\t\t<qCom>" + detProd[i, 7] + "</qCom>");
                    arqNFe.WriteLine("\t\t\t\t<vUnCom>" + util.FormataValor(detProd[i, 8], 4) + "</vUnCom>");
                    arqNFe.WriteLine("\t\t\t\t<vProd>" + util.FormataValor(detProd[i, 9], 2) + "</vProd>");

                    // The taxable GTIN follows the same length rule as cEAN, checked against
                    // column 10.
                    if (detProd[i, 10].Length == 8 || detProd[i, 10].Length == 12 || detProd[i, 10].Length == 13 || detProd[i, 10].Length == 14)
                        arqNFe.WriteLine("\t\t\t\t<cEANTrib>" + detProd[i, 10] + "</cEANTrib>");
                    else
                        arqNFe.WriteLine("\t\t\t\t<cEANTrib></cEANTrib>");

                    // The taxable unit is upper-cased, unlike uCom, which is written as given.
                    arqNFe.WriteLine("\t\t\t\t<uTrib>" + detProd[i, 11].ToUpper() + "</uTrib>");
                    arqNFe.WriteLine("\t\t\t\t<qTrib>" + util.FormataValor(detProd[i, 12], 4) + "</qTrib>");
                    arqNFe.WriteLine("\t\t\t\t<vUnTrib>" + util.FormataValor(detProd[i, 13], 4) + "</vUnTrib>");
                    if (Convert.ToDouble(detProd[i, 14]) > 0)
                        arqNFe.WriteLine("\t\t\t\t<vFrete>" + util.FormataValor(detProd[i, 14], 2) + "</vFrete>");
                    if (Convert.ToDouble(detProd[i, 15]) > 0)
                        arqNFe.WriteLine("\t\t\t\t<vSeg>" + util.FormataValor(detProd[i, 15], 2) + "</vSeg>");
                    if (Convert.ToDouble(detProd[i, 16]) > 0)
                        arqNFe.WriteLine("\t\t\t\t<vDesc>" + util.FormataValor(detProd[i, 16], 2) + "</vDesc>");
                    // indTot comes from column 76 without any check.
                    arqNFe.WriteLine("\t\t\t\t<indTot>" + detProd[i, 76] + "</indTot>");

                    // The medicine block is gated on the lot number in column 71; columns 72 to 75
                    // are then read, with quantity and price going through util.FormataValor.
                    if (detProd[i, 71] != string.Empty)
                    {
                        arqNFe.WriteLine("           <med>");
                        arqNFe.WriteLine("            <nLote>" + util.CortaTexto(detProd[i, 71], 20) + "</nLote>");
                        arqNFe.WriteLine("            <qLote>" + util.FormataValor(detProd[i, 72], 3) + "</qLote>");
                        arqNFe.WriteLine("            <dFab>" + detProd[i, 73] + "</dFab>");
                        arqNFe.WriteLine("            <dVal>" + detProd[i, 74] + "</dVal>");
                        arqNFe.WriteLine("            <vPMC>" + util.FormataValor(detProd[i, 75], 2) + "</vPMC>");
                        arqNFe.WriteLine("           </med>");
                    }

                    //--> tag Declaração de Importação
                    if (detProd[i, 60] != String.Empty)
                    {
                        // The import declaration block is gated on column 60 and always contains
                        // exactly one adi entry built from columns 66 to 68.
                        arqNFe.WriteLine("           <DI>");
                        arqNFe.WriteLine("             <nDI>" + detProd[i, 60] + "</nDI>");
                        arqNFe.WriteLine("             <dDI>" + detProd[i, 61] + "</dDI>");
                        arqNFe.WriteLine("             <xLocDesemb>" + detProd[i, 62] + "</xLocDesemb>");
                        arqNFe.WriteLine("             <UFDesemb>" + detProd[i, 63] + "</UFDesemb>");
                        arqNFe.WriteLine("             <dDesemb>" + detProd[i, 64] + "</dDesemb>");
                        arqNFe.WriteLine("             <cExportador>" + detProd[i, 65] + "</cExportador>");
                        arqNFe.WriteLine("             	<adi>");
                        arqNFe.WriteLine("               <nAdicao>" + detProd[i, 66] + "</nAdicao>");
                        arqNFe.WriteLine("               <nSeqAdic>" + detProd[i, 67] + "</nSeqAdic>");
                        arqNFe.WriteLine("               <cFabricante>" + detProd[i, 68] + "</cFabricante>");

                        // vDescDI is optional and written as given, without formatting.
                        if (detProd[i, 69] != String.Empty)
                            arqNFe.WriteLine("               <vDescDI>" + detProd[i, 69] + "</vDescDI>");

                        arqNFe.WriteLine("             	</adi>");
                        arqNFe.WriteLine("           </DI>");
                    }



                    arqNFe.WriteLine("\t\t\t</prod>");
                    arqNFe.WriteLine("\t\t\t<imposto>");

                    /* Serviço */
                    if (detProd[i, 43] != string.Empty)
                    {
                        // The service path is chosen when column 43 (list-of-services code) is
                        // non-empty; in that case ICMS, IPI and II are not written at all, while
                        // PIS and COFINS below still are.
                        arqNFe.WriteLine("     <ISSQN>");
                        arqNFe.WriteLine("      <vBC>" + util.FormataValor(detProd[i, 39], 2) + "</vBC>");
                        arqNFe.WriteLine("      <vAliq>" + util.FormataValor(detProd[i, 40], 2) + "</vAliq>");
                        arqNFe.WriteLine("      <vISSQN>" + util.FormataValor(detProd[i, 41], 2) + "</vISSQN>");
                        arqNFe.WriteLine("      <cMunFG>" + detProd[i, 42] + "</cMunFG>");
                        arqNFe.WriteLine("      <cListServ>" + detProd[i, 43] + "</cListServ>");
                        // cSitTrib is read from column 70, far from the other ISSQN columns 39 to
                        // 43.
                        arqNFe.WriteLine("      <cSitTrib>" + detProd[i, 70] + "</cSitTrib>");
                        arqNFe.WriteLine("     </ISSQN>");
                    }
                    else
                    {
                        /* ICMS */
                        arqNFe.WriteLine("\t\t\t\t<ICMS>");
                        // The ICMS group is chosen by exact string match on column 18, so "0" does
                        // not match "00" and, like any unmatched value, falls to the final else
                        // that writes ICMSSN102. Base and rate columns 19 to 22 are shared by the
                        // regular branches.
                        if (detProd[i, 18] == "00")
                        {
                            arqNFe.WriteLine("\t\t\t\t\t<ICMS00>");
                            arqNFe.WriteLine("\t\t\t\t\t\t<orig>" + detProd[i, 17] + "</orig>");
                            arqNFe.WriteLine("\t\t\t\t\t\t<CST>" + detProd[i, 18] + "</CST>");
                            arqNFe.WriteLine("\t\t\t\t\t\t<modBC>" + detProd[i, 19] + "</modBC>");
                            arqNFe.WriteLine("\t\t\t\t\t\t<vBC>" + util.FormataValor(detProd[i, 20], 2) + "</vBC>");
                            arqNFe.WriteLine("\t\t\t\t\t\t<pICMS>" + util.FormataValor(detProd[i, 21], 2) + "</pICMS>");
                            arqNFe.WriteLine("\t\t\t\t\t\t<vICMS>" + util.FormataValor(detProd[i, 22], 2) + "</vICMS>");
                            arqNFe.WriteLine("\t\t\t\t\t</ICMS00>");
                        }
                        else if (detProd[i, 18] == "10")
                        {
                            arqNFe.WriteLine("      <ICMS10>");
                            arqNFe.WriteLine("\t\t\t<orig>" + detProd[i, 17] + "</orig>");
                            arqNFe.WriteLine("\t\t\t<CST>" + detProd[i, 18] + "</CST>");
                            arqNFe.WriteLine("\t\t\t<modBC>" + detProd[i, 19] + "</modBC>");
                            arqNFe.WriteLine("\t\t\t<vBC>" + util.FormataValor(detProd[i, 20], 2) + "</vBC>");
                            arqNFe.WriteLine("\t\t\t<pICMS>" + util.FormataValor(detProd[i, 21], 2) + "</pICMS>");
                            arqNFe.WriteLine("\t\t\t<vICMS>" + util.FormataValor(detProd[i, 22], 2) + "</vICMS>");
                            // CST 10 adds the substitution group: modBCST from column 46, optional
                            // pMVAST (47) and pRedBCST (48), then base, rate and value from 49, 50
                            // and 51.
                            arqNFe.WriteLine("\t\t\t<modBCST>" + detProd[i, 46] + "</modBCST>");
                            // Optional percentages are omitted when their column is empty;
                            // non-empty values go through util.FormataValor.
                            if (detProd[i, 47] != String.Empty)
                                arqNFe.WriteLine("\t\t\t<pMVAST>" + util.FormataValor(detProd[i, 47], 2) + "</pMVAST>");
                            if (detProd[i, 48] != String.Empty)
                                arqNFe.WriteLine("\t\t\t<pRedBCST>" + util.FormataValor(detProd[i, 48], 2) + "</pRedBCST>");
                            arqNFe.WriteLine("\t\t\t<vBCST>" + util.FormataValor(detProd[i, 49], 2) + "</vBCST>");
                            arqNFe.WriteLine("\t\t\t<pICMSST>" + util.FormataValor(detProd[i, 50], 2) + "</pICMSST>");
                            arqNFe.WriteLine("\t\t\t<vICMSST>" + util.FormataValor(detProd[i, 51], 2) + "</vICMSST>");
                            arqNFe.WriteLine("      </ICMS10>");
                        }
                        else if (detProd[i, 18] == "20")
                        {
                            arqNFe.WriteLine("      <ICMS20>");
                            arqNFe.WriteLine("       <orig>" + detProd[i, 17] + "</orig>");
                            arqNFe.WriteLine("       <CST>" + detProd[i, 18] + "</CST>");
                            arqNFe.WriteLine("       <modBC>" + detProd[i, 19] + "</modBC>");
                            // The reduction percentage for 20, 51 and 70 comes from column 52.
                            arqNFe.WriteLine("       <pRedBC>" + util.FormataValor(detProd[i, 52], 2) + "</pRedBC>");
                            arqNFe.WriteLine("       <vBC>" + util.FormataValor(detProd[i, 20], 2) + "</vBC>");
                            arqNFe.WriteLine("       <pICMS>" + util.FormataValor(detProd[i, 21], 2) + "</pICMS>");
                            arqNFe.WriteLine("       <vICMS>" + util.FormataValor(detProd[i, 22], 2) + "</vICMS>");
                            arqNFe.WriteLine("      </ICMS20>");
                        }
                        else if (detProd[i, 18] == "30")
                        {
                            arqNFe.WriteLine("      <ICMS30>");
                            arqNFe.WriteLine("       <orig>" + detProd[i, 17] + "</orig>");
                            arqNFe.WriteLine("       <CST>" + detProd[i, 18] + "</CST>");
                            // CST 30 has no own-ICMS fields, only the substitution group, and
                            // takes its pRedBCST from column 52.
                            arqNFe.WriteLine("       <modBCST>" + detProd[i, 46] + "</modBCST>");
                            if (detProd[i, 47] != String.Empty)
                                arqNFe.WriteLine("       <pMVAST>" + util.FormataValor(detProd[i, 47], 2) + "</pMVAST>");
                            if (detProd[i, 52] != String.Empty)
                                arqNFe.WriteLine("       <pRedBCST>" + util.FormataValor(detProd[i, 52], 2) + "</pRedBCST>");
                            arqNFe.WriteLine("       <vBCST>" + util.FormataValor(detProd[i, 49], 2) + "</vBCST>");
                            arqNFe.WriteLine("       <pICMSST>" + util.FormataValor(detProd[i, 50], 2) + "</pICMSST>");
                            arqNFe.WriteLine("       <vICMSST>" + util.FormataValor(detProd[i, 51], 2) + "</vICMSST>");
                            arqNFe.WriteLine("      </ICMS30>");
                        }
                        else if (detProd[i, 18] == "40" || detProd[i, 18] == "41" || detProd[i, 18] == "50")
                        {
                            // CSTs 40, 41 and 50 all share the ICMS40 element and carry only
                            // origin and CST.
                            arqNFe.WriteLine("      <ICMS40>");
                            arqNFe.WriteLine("       <orig>" + detProd[i, 17] + "</orig>");
                            arqNFe.WriteLine("       <CST>" + detProd[i, 18] + "</CST>");
                            arqNFe.WriteLine("      </ICMS40>");
                        }
                        else if (detProd[i, 18] == "51")
                        {
                            arqNFe.WriteLine("      <ICMS51>");
                            arqNFe.WriteLine("       <orig>" + detProd[i, 17] + "</orig>");
                            arqNFe.WriteLine("       <CST>" + detProd[i, 18] + "</CST>");
                            arqNFe.WriteLine("       <modBC>" + detProd[i, 19] + "</modBC>");
                            arqNFe.WriteLine("       <pRedBC>" + util.FormataValor(detProd[i, 52], 2) + "</pRedBC>");
                            arqNFe.WriteLine("       <vBC>" + util.FormataValor(detProd[i, 20], 2) + "</vBC>");
                            arqNFe.WriteLine("       <pICMS>" + util.FormataValor(detProd[i, 21], 2) + "</pICMS>");
                            arqNFe.WriteLine("       <vICMS>" + util.FormataValor(detProd[i, 22], 2) + "</vICMS>");
                            arqNFe.WriteLine("      </ICMS51>");
                        }
                        else if (detProd[i, 18] == "60")
                        {
                            arqNFe.WriteLine("      <ICMS60>");
                            arqNFe.WriteLine("       <orig>" + detProd[i, 17] + "</orig>");
                            arqNFe.WriteLine("       <CST>" + detProd[i, 18] + "</CST>");
                            // CST 60 reuses columns 49 and 51 for the retained base and retained
                            // tax.
                            arqNFe.WriteLine("       <vBCSTRet>" + util.FormataValor(detProd[i, 49], 2) + "</vBCSTRet>");
                            arqNFe.WriteLine("       <vICMSSTRet>" + util.FormataValor(detProd[i, 51], 2) + "</vICMSSTRet>");
                            arqNFe.WriteLine("      </ICMS60>");
                        }
                        else if (detProd[i, 18] == "70")
                        {
                            arqNFe.WriteLine("      <ICMS70>");
                            arqNFe.WriteLine("       <orig>" + detProd[i, 17] + "</orig>");
                            arqNFe.WriteLine("       <CST>" + detProd[i, 18] + "</CST>");
                            arqNFe.WriteLine("       <modBC>" + detProd[i, 19] + "</modBC>");
                            arqNFe.WriteLine("       <pRedBC>" + util.FormataValor(detProd[i, 52], 2) + "</pRedBC>");
                            arqNFe.WriteLine("       <vBC>" + util.FormataValor(detProd[i, 20], 2) + "</vBC>");
                            arqNFe.WriteLine("       <pICMS>" + util.FormataValor(detProd[i, 21], 2) + "</pICMS>");
                            arqNFe.WriteLine("       <vICMS>" + util.FormataValor(detProd[i, 22], 2) + "</vICMS>");
                            arqNFe.WriteLine("       <modBCST>" + detProd[i, 46] + "</modBCST>");
                            if (detProd[i, 47] != String.Empty)
                                arqNFe.WriteLine("       <pMVAST>" + util.FormataValor(detProd[i, 47], 2) + "</pMVAST>");
                            if (detProd[i, 48] != String.Empty)
                                arqNFe.WriteLine("       <pRedBCST>" + util.FormataValor(detProd[i, 48], 2) + "</pRedBCST>");
                            arqNFe.WriteLine("       <vBCST>" + util.FormataValor(detProd[i, 49], 2) + "</vBCST>");
                            arqNFe.WriteLine("       <pICMSST>" + util.FormataValor(detProd[i, 50], 2) + "</pICMSST>");
                            arqNFe.WriteLine("       <vICMSST>" + util.FormataValor(detProd[i, 51], 2) + "</vICMSST>");
                            arqNFe.WriteLine("      </ICMS70>");
                        }
                        else if (detProd[i, 18] == "90")
                        {
                            arqNFe.WriteLine("      <ICMS90>");
                            arqNFe.WriteLine("       <orig>" + detProd[i, 17] + "</orig>");
                            arqNFe.WriteLine("       <CST>" + detProd[i, 18] + "</CST>");
                            arqNFe.WriteLine("       <modBC>" + detProd[i, 19] + "</modBC>");
                            arqNFe.WriteLine("       <vBC>" + util.FormataValor(detProd[i, 20], 2) + "</vBC>");
                            arqNFe.WriteLine("       <pICMS>" + util.FormataValor(detProd[i, 21], 2) + "</pICMS>");
                            arqNFe.WriteLine("       <vICMS>" + util.FormataValor(detProd[i, 22], 2) + "</vICMS>");
                            arqNFe.WriteLine("       <modBCST>" + detProd[i, 46] + "</modBCST>");
                            // For CST 90 pMVAST and pRedBCST are written whether or not their
                            // columns are empty.
                            arqNFe.WriteLine("       <pMVAST>" + util.FormataValor(detProd[i, 47], 2) + "</pMVAST>");
                            arqNFe.WriteLine("       <pRedBCST>" + util.FormataValor(detProd[i, 48], 2) + "</pRedBCST>");
                            arqNFe.WriteLine("       <vBCST>" + util.FormataValor(detProd[i, 49], 2) + "</vBCST>");
                            arqNFe.WriteLine("       <pICMSST>" + util.FormataValor(detProd[i, 50], 2) + "</pICMSST>");
                            arqNFe.WriteLine("       <vICMSST>" + util.FormataValor(detProd[i, 51], 2) + "</vICMSST>");
                            arqNFe.WriteLine("      </ICMS90>");
                        }
                        else if (detProd[i, 18] == "101")
                        {
                            // CSOSN 101 writes columns 80 and 81 exactly as given, without
                            // util.FormataValor.
                            arqNFe.WriteLine("      <ICMSSN101>");
                            arqNFe.WriteLine("      <orig>" + detProd[i, 17] + "</orig>");
                            arqNFe.WriteLine("      <CSOSN>101</CSOSN>");
                            arqNFe.WriteLine("      <pCredSN>" + detProd[i, 80] + "</pCredSN>");
                            arqNFe.WriteLine("      <vCredICMSSN>" + detProd[i, 81] + "</vCredICMSSN>");
                            arqNFe.WriteLine("      </ICMSSN101>");
                        }
                        else if (detProd[i, 18] == "101" || detProd[i, 18] == "103" || detProd[i, 18] == "300" || detProd[i, 18] == "400")
                        {
                            // CSOSN 103, 300 and 400 share the ICMSSN102 element, with the
                            // supplied code as CSOSN.
                            arqNFe.WriteLine("      <ICMSSN102>");
                            arqNFe.WriteLine("      <orig>" + detProd[i, 17] + "</orig>");
                            arqNFe.WriteLine("      <CSOSN>" + detProd[i, 18] + "</CSOSN>");
                            arqNFe.WriteLine("      </ICMSSN102>");
                        }
                        else if (detProd[i, 18] == "201")
                        {
                            // CSOSN 201 writes pMVAST and pRedBCST unformatted when present, but
                            // formats the credit fields from columns 80 and 81.
                            arqNFe.WriteLine("      <ICMSSN201>");
                            arqNFe.WriteLine("      <orig>" + detProd[i, 17] + "</orig>");
                            arqNFe.WriteLine("      <CSOSN>201</CSOSN>");
                            arqNFe.WriteLine("      <modBCST>" + detProd[i, 46] + "</modBCST>");
                            if (detProd[i, 47] != String.Empty)
                                arqNFe.WriteLine("      <pMVAST>" + detProd[i, 47] + "</pMVAST>");
                            if (detProd[i, 48] != String.Empty)
                                arqNFe.WriteLine("      <pRedBCST>" + detProd[i, 48] + "</pRedBCST>");
                            arqNFe.WriteLine("      <vBCST>" + util.FormataValor(detProd[i, 49], 2) + "</vBCST>");
                            arqNFe.WriteLine("      <pICMSST>" + util.FormataValor(detProd[i, 50], 2) + "</pICMSST>");
                            arqNFe.WriteLine("      <vICMSST>" + util.FormataValor(detProd[i, 51], 2) + "</vICMSST>");
                            arqNFe.WriteLine("      <pCredSN>" + util.FormataValor(detProd[i, 80], 2) + "</pCredSN>");
                            arqNFe.WriteLine("      <vCredICMSSN>" + util.FormataValor(detProd[i, 81], 2) + "</vCredICMSSN>");
                            arqNFe.WriteLine("      </ICMSSN201>");
                        }
                        else if (detProd[i, 18] == "202" || detProd[i, 18] == "203")
                        {
                            // 202 and 203 share one element; as in 201, the optional percentages
                            // are written raw, so callers must pass them already formatted.
                            arqNFe.WriteLine("      <ICMSSN202>");
                            arqNFe.WriteLine("        <orig>" + detProd[i, 17] + "</orig>");
                            arqNFe.WriteLine("        <CSOSN>" + detProd[i, 18] + "</CSOSN>");
                            arqNFe.WriteLine("        <modBCST>" + detProd[i, 46] + "</modBCST>");
                            if (detProd[i, 47] != String.Empty)
                                arqNFe.WriteLine("        <pMVAST>" + detProd[i, 47] + "</pMVAST>");
                            if (detProd[i, 48] != String.Empty)
                                arqNFe.WriteLine("        <pRedBCST>" + detProd[i, 48] + "</pRedBCST>");
                            arqNFe.WriteLine("        <vBCST>" + util.FormataValor(detProd[i, 49], 2) + "</vBCST>");
                            arqNFe.WriteLine("        <pICMSST>" + util.FormataValor(detProd[i, 50], 2) + "</pICMSST>");
                            arqNFe.WriteLine("        <vICMSST>" + util.FormataValor(detProd[i, 51], 2) + "</vICMSST>");
                            arqNFe.WriteLine("      </ICMSSN202>");
                        }
                        else if (detProd[i, 18] == "500")
                        {
                            // CSOSN 500 mirrors CST 60, reusing columns 49 and 51 for the retained
                            // values.
                            arqNFe.WriteLine("      <ICMSSN500>");
                            arqNFe.WriteLine("        <orig>" + detProd[i, 17] + "</orig>");
                            arqNFe.WriteLine("        <CSOSN>500</CSOSN>");
                            arqNFe.WriteLine("        <vBCSTRet>" + util.FormataValor(detProd[i, 49], 2) + "</vBCSTRet>");
                            arqNFe.WriteLine("        <vICMSSTRet>" + util.FormataValor(detProd[i, 51], 2) + "</vICMSSTRet>");
                            arqNFe.WriteLine("      </ICMSSN500>");
                        }
                        else if (detProd[i, 18] == "900")
                        {
                            // CSOSN 900 mixes own ICMS (19 to 22, optional reduction from 52),
                            // substitution (46 to 48, 50, 51) and credit fields (80, 81 written
                            // raw).
                            arqNFe.WriteLine("      <ICMSSN900>");
                            arqNFe.WriteLine("        <orig>" + detProd[i, 17] + "</orig>");
                            arqNFe.WriteLine("        <CSOSN>900</CSOSN>");
                            arqNFe.WriteLine("         <modBC>" + detProd[i, 19] + "</modBC>");
                            arqNFe.WriteLine("         <vBC>" + util.FormataValor(detProd[i, 20], 2) + "</vBC>");
                            if (detProd[i, 52] != String.Empty)
                                arqNFe.WriteLine("         <pRedBCST>" + util.FormataValor(detProd[i, 52], 2) + "</pRedBCST>");
                            arqNFe.WriteLine("          <pICMS>" + util.FormataValor(detProd[i, 21], 2) + "</pICMS>");
                            arqNFe.WriteLine("          <vICMS>" + util.FormataValor(detProd[i, 22], 2) + "</vICMS>");
                            arqNFe.WriteLine("\t  \t\t<modBCST>" + detProd[i, 46] + "</modBCST>");
                            if (detProd[i, 47] != String.Empty)
                                arqNFe.WriteLine("\t  \t\t<pMVAST>" + util.FormataValor(detProd[i, 47], 2) + "</pMVAST>");
                            if (detProd[i, 48] != String.Empty)
                                arqNFe.WriteLine("\t\t\t<pRedBCST>" + util.FormataValor(detProd[i, 48], 2) + "</pRedBCST>");
                            arqNFe.WriteLine("          <pICMSST>" + util.FormataValor(detProd[i, 50], 2) + "</pICMSST>");
                            arqNFe.WriteLine("          <vICMSST>" + util.FormataValor(detProd[i, 51], 2) + "</vICMSST>");
                            arqNFe.WriteLine("          <pCredSN>" + detProd[i, 80] + "</pCredSN>");
                            arqNFe.WriteLine("          <vCredICMSSN>" + detProd[i, 81] + "</vCredICMSSN>");
                            arqNFe.WriteLine("      </ICMSSN900>");
                        }
                        else
                        {
                            // Every value not matched above, including "102", an empty string or
                            // an unknown code, ends up here as ICMSSN102 with that value as CSOSN.
                            arqNFe.WriteLine("      <ICMSSN102>");
                            arqNFe.WriteLine("      <orig>" + detProd[i, 17] + "</orig>");
                            arqNFe.WriteLine("      <CSOSN>" + detProd[i, 18] + "</CSOSN>");
                            arqNFe.WriteLine("      </ICMSSN102>");
                        }
                        arqNFe.WriteLine("\t\t\t\t</ICMS>");
                        /* IPI */

                        if (detProd[i, 25] != String.Empty && detProd[i, 25] != "0" &&  detProd[i, 26] != String.Empty && detProd[i, 26] != "0" )
                        {
                            // IPI is written only when both the rate (25) and the value (26) are
                            // non-empty and not the literal "0"; the test is on strings, so "0.00"
                            // still passes and writes the group.
                            arqNFe.WriteLine("\t\t\t<IPI>");
                            // Class, producer CNPJ, seal code, seal quantity and framework code
                            // are fixed placeholders not taken from any column.
                            arqNFe.WriteLine("      <clEnq>0</clEnq>");
                            arqNFe.WriteLine("      <CNPJProd>00000000000000</CNPJProd>");
                            arqNFe.WriteLine("      <cSelo>0</cSelo>");
                            arqNFe.WriteLine("      <qSelo>0</qSelo>");
                            arqNFe.WriteLine("      <cEnq>0</cEnq>");
                            if (detProd[i, 23] == "00" || detProd[i, 23] == "49" || detProd[i, 23] == "50" || detProd[i, 23] == "99")
                            {
                                // IPI CSTs 00, 49, 50 and 99 write IPITrib; any other code in
                                // column 23 writes IPINT with only the CST.
                                arqNFe.WriteLine("       <IPITrib>");
                                arqNFe.WriteLine("        <CST>" + detProd[i, 23] + "</CST>");
                                // A non-empty column 78 selects taxation by unit quantity (78, 79
                                // with precision 4) instead of base and rate (24, 25 with
                                // precision 2).
                                if (detProd[i, 78] != String.Empty)
                                {
                                    arqNFe.WriteLine("        <qUnid>" + util.FormataValor(detProd[i, 78], 4) + "</qUnid>");
                                    arqNFe.WriteLine("        <vUnid>" + util.FormataValor(detProd[i, 79], 4) + "</vUnid>");
                                }
                                else
                                {
                                    arqNFe.WriteLine("        <vBC>" + util.FormataValor(detProd[i, 24], 2) + "</vBC>");
                                    arqNFe.WriteLine("        <pIPI>" + util.FormataValor(detProd[i, 25], 2) + "</pIPI>");
                                }
                                arqNFe.WriteLine("        <vIPI>" + util.FormataValor(detProd[i, 26], 2) + "</vIPI>");
                                arqNFe.WriteLine("       </IPITrib>");
                            }
                            else
                            {
                                arqNFe.WriteLine("       <IPINT>");
                                arqNFe.WriteLine("        <CST>" + detProd[i, 23] + "</CST>");
                                arqNFe.WriteLine("       </IPINT>");
                            }
                            arqNFe.WriteLine("\t\t\t</IPI>");
                        }
                        // Import tax is written only when column 29 is non-empty and not "0",
                        // reading base, customs expenses, tax and IOF from 27 to 30.
                        if (detProd[i, 29] != String.Empty && detProd[i, 29] != "0")
                        {
                            arqNFe.WriteLine("     <II>");
                            arqNFe.WriteLine("      <vBC>" + util.FormataValor(detProd[i, 27], 2) + "</vBC>");
                            arqNFe.WriteLine("      <vDespAdu>" + util.FormataValor(detProd[i, 28], 2) + "</vDespAdu>");
                            arqNFe.WriteLine("      <vII>" + util.FormataValor(detProd[i, 29], 2) + "</vII>");
                            arqNFe.WriteLine("      <vIOF>" + util.FormataValor(detProd[i, 30], 2) + "</vIOF>");
                            arqNFe.WriteLine("     </II>");
                        }
                    }

                    /* PIS */
                    arqNFe.WriteLine("     <PIS>");
                    // PIS CST 01 and 02 write PISAliq from columns 32 to 34.
                    if (detProd[i, 31] == "01" || detProd[i, 31] == "02")
                    {
                        /** PISAliq **/
                        arqNFe.WriteLine("      <PISAliq>");
                        arqNFe.WriteLine("       <CST>" + detProd[i, 31] + "</CST>");
                        arqNFe.WriteLine("       <vBC>" + util.FormataValor(detProd[i, 32], 2) + "</vBC>");
                        arqNFe.WriteLine("       <pPIS>" + util.FormataValor(detProd[i, 33], 2) + "</pPIS>");
                        arqNFe.WriteLine("       <vPIS>" + util.FormataValor(detProd[i, 34], 2) + "</vPIS>");
                        arqNFe.WriteLine("      </PISAliq>");
                    }
                    else if (detProd[i, 31] == "09")
                    {
                        /** PISQtde **/
                        arqNFe.WriteLine("      <PISQtde>");
                        // PIS CST 09 uses the commercial quantity in column 7 as base quantity,
                        // formatted with precision 4, and the per-unit rate in column 45, also
                        // with precision 4.
                        arqNFe.WriteLine("       <CST>" + detProd[i, 31] + "</CST>");
                        arqNFe.WriteLine("       <qBCProd>" + util.FormataValor(detProd[i, 7], 4) + "</qBCProd>");
                        arqNFe.WriteLine("       <vAliqProd>" + util.FormataValor(detProd[i, 45], 4) + "</vAliqProd>");
                        arqNFe.WriteLine("       <vPIS>" + util.FormataValor(detProd[i, 34], 2) + "</vPIS>");
                        arqNFe.WriteLine("      </PISQtde>");
                    }
                    else if (detProd[i, 31] == "99")
                    {
                        /** PISOutr **/
                        arqNFe.WriteLine("      <PISOutr>");
                        // The CST is written as the literal 99, matching the branch condition.
                        arqNFe.WriteLine("       <CST>99</CST>");
                        arqNFe.WriteLine("       <vBC>" + util.FormataValor(detProd[i, 32], 2) + "</vBC>");
                        arqNFe.WriteLine("       <pPIS>" + util.FormataValor(detProd[i, 33], 2) + "</pPIS>");
                        arqNFe.WriteLine("       <vPIS>" + util.FormataValor(detProd[i, 34], 2) + "</vPIS>");
                        arqNFe.WriteLine("      </PISOutr>");
                    }
                    else // demais situações
                    {
                        // Every other PIS CST, including an empty one, writes PISNT with the
                        // supplied code.
                        arqNFe.WriteLine("      <PISNT>");
                        arqNFe.WriteLine("       <CST>" + detProd[i, 31] + "</CST>");
                        arqNFe.WriteLine("      </PISNT>");
                    }
                    arqNFe.WriteLine("     </PIS>");
                    // PIS substitution is written only when column 56 is non-empty and parses
                    // above zero; a non-numeric value throws a FormatException.
                    if (detProd[i, 56] != string.Empty)
                        if (Convert.ToDouble(detProd[i, 56]) > 0)
                        {
                            arqNFe.WriteLine("     <PISST>");
                            arqNFe.WriteLine("\t\t\t<vBC>" + util.FormataValor(detProd[i, 54], 2) + "</vBC>");
                            arqNFe.WriteLine("\t\t\t<pPIS>" + util.FormataValor(detProd[i, 55], 2) + "</pPIS>");
                            arqNFe.WriteLine("\t\t\t<vPIS>" + util.FormataValor(detProd[i, 56], 2) + "</vPIS>");
                            arqNFe.WriteLine("     </PISST>");
                        }
                    /* COFINS */
                    arqNFe.WriteLine("     <COFINS>");
                    // COFINS CST 01 and 02 write COFINSAliq from columns 36 to 38.
                    if (detProd[i, 35] == "01" || detProd[i, 35] == "02")
                    {
                        /** COFINSAliq **/
                        arqNFe.WriteLine("      <COFINSAliq>");
                        arqNFe.WriteLine("       <CST>" + detProd[i, 35] + "</CST>");
                        arqNFe.WriteLine("       <vBC>" + util.FormataValor(detProd[i, 36], 2) + "</vBC>");
                        arqNFe.WriteLine("       <pCOFINS>" + util.FormataValor(detProd[i, 37], 2) + "</pCOFINS>");
                        arqNFe.WriteLine("       <vCOFINS>" + util.FormataValor(detProd[i, 38], 2) + "</vCOFINS>");
                        arqNFe.WriteLine("      </COFINSAliq>");
                    }
                    else if (detProd[i, 35] == "03")
                    {
                        /** COFINSQtde **/
                        arqNFe.WriteLine("      <COFINSQtde>");
                        // COFINS uses CST 03 for quantity taxation, reading the per-unit rate from
                        // column 44 with precision 2, whereas the PIS branch uses 09, column 45
                        // and precision 4.
                        arqNFe.WriteLine("       <CST>" + detProd[i, 35] + "</CST>");
                        arqNFe.WriteLine("       <qBCProd>" + util.FormataValor(detProd[i, 7], 4) + "</qBCProd>");
                        arqNFe.WriteLine("       <vAliqProd>" + util.FormataValor(detProd[i, 44], 2) + "</vAliqProd>");
                        arqNFe.WriteLine("       <vCOFINS>" + util.FormataValor(detProd[i, 38], 2) + "</vCOFINS>");
                        arqNFe.WriteLine("      </COFINSQtde>");
                    }
                    else if (detProd[i, 35] == "99")
                    {
                        /** COFINSOutr **/
                        arqNFe.WriteLine("      <COFINSOutr>");
                        arqNFe.WriteLine("       <CST>" + detProd[i, 35] + "</CST>");
                        arqNFe.WriteLine("       <vBC>" + util.FormataValor(detProd[i, 36], 2) + "</vBC>");
                        arqNFe.WriteLine("       <pCOFINS>" + util.FormataValor(detProd[i, 37], 2) + "</pCOFINS>");
                        arqNFe.WriteLine("       <vCOFINS>" + util.FormataValor(detProd[i, 38], 2) + "</vCOFINS>");
                        arqNFe.WriteLine("      </COFINSOutr>");
                    }
                    else
                    {
                        /** COFINSNT **/
                        arqNFe.WriteLine("      <COFINSNT>");
                        // Every other COFINS CST writes COFINSNT.
                        arqNFe.WriteLine("       <CST>" + detProd[i, 35] + "</CST>");
                        arqNFe.WriteLine("      </COFINSNT>");
                    }
                    arqNFe.WriteLine("     </COFINS>");
                    // COFINS substitution follows the same non-empty and above-zero test as PIS,
                    // on column 59.
                    if (detProd[i, 59] != string.Empty)
                        if (Convert.ToDouble(detProd[i, 59]) > 0)
                        {
                            arqNFe.WriteLine("     <COFINSST>");
                            arqNFe.WriteLine("		     <vBC>" + util.FormataValor(detProd[i, 57], 2) + "</vBC>");
                            arqNFe.WriteLine("		     <pCOFINS>" + util.FormataValor(detProd[i, 58], 2) + "</pCOFINS>");
                            arqNFe.WriteLine("		     <vCOFINS>" + util.FormataValor(detProd[i, 59], 2) + "</vCOFINS>");
                            arqNFe.WriteLine("     </COFINSST>");
                        }
                    arqNFe.WriteLine("\t\t\t</imposto>");

                    // Additional product information is written as given, without cleaning or
                    // length limit.
                    if (detProd[i, 53] != string.Empty)
                        arqNFe.WriteLine("<infAdProd>" + detProd[i, 53] + "</infAdProd>");

                    arqNFe.WriteLine("\t\t</det>");
                }

                // The totals are taken verbatim from the total array; nothing here sums the items
                // or checks the totals against them.
                arqNFe.WriteLine("\t\t<total>");
                arqNFe.WriteLine("\t\t\t<ICMSTot>");
                arqNFe.WriteLine("\t\t\t\t<vBC>" + util.FormataValor(total[0], 2) + "</vBC>");
                arqNFe.WriteLine("\t\t\t\t<vICMS>" + util.FormataValor(total[1], 2) + "</vICMS>");
                arqNFe.WriteLine("\t\t\t\t<vBCST>" + util.FormataValor(total[2], 2) + "</vBCST>");
                arqNFe.WriteLine("\t\t\t\t<vST>" + util.FormataValor(total[3], 2) + "</vST>");
                arqNFe.WriteLine("\t\t\t\t<vProd>" + util.FormataValor(total[4], 2) + "</vProd>");
                arqNFe.WriteLine("\t\t\t\t<vFrete>" + util.FormataValor(total[5], 2) + "</vFrete>");
                arqNFe.WriteLine("\t\t\t\t<vSeg>" + util.FormataValor(total[6], 2) + "</vSeg>");
                arqNFe.WriteLine("\t\t\t\t<vDesc>" + util.FormataValor(total[7], 2) + "</vDesc>");
                arqNFe.WriteLine("\t\t\t\t<vII>" + util.FormataValor(total[8], 2) + "</vII>");
                arqNFe.WriteLine("\t\t\t\t<vIPI>" + util.FormataValor(total[9], 2) + "</vIPI>");
                arqNFe.WriteLine("\t\t\t\t<vPIS>" + util.FormataValor(total[10], 2) + "</vPIS>");
                arqNFe.WriteLine("\t\t\t\t<vCOFINS>" + util.FormataValor(total[11], 2) + "</vCOFINS>");
                arqNFe.WriteLine("\t\t\t\t<vOutro>" + util.FormataValor(total[12], 2) + "</vOutro>");
                arqNFe.WriteLine("\t\t\t\t<vNF>" + util.FormataValor(total[13], 2) + "</vNF>");
                arqNFe.WriteLine("\t\t\t</ICMSTot>");
                // The service totals group is written only when total[14] is non-empty, and then
                // reads total[15] to total[18].
                if (total[14] != string.Empty)
                {
                    arqNFe.WriteLine("\t\t\t<ISSQNtot>");
                    arqNFe.WriteLine("\t\t\t\t<vServ>" + util.FormataValor(total[14], 2) + "</vServ>");
                    arqNFe.WriteLine("\t\t\t\t<vBC>" + util.FormataValor(total[15], 2) + "</vBC>");
                    arqNFe.WriteLine("\t\t\t\t<vISS>" + util.FormataValor(total[16], 2) + "</vISS>");
                    arqNFe.WriteLine("\t\t\t\t<vPIS>" + util.FormataValor(total[17], 2) + "</vPIS>");
                    arqNFe.WriteLine("\t\t\t\t<vCOFINS>" + util.FormataValor(total[18], 2) + "</vCOFINS>");
                    arqNFe.WriteLine("\t\t\t</ISSQNtot>");
                }
                arqNFe.WriteLine("\t\t</total>");
                arqNFe.WriteLine("\t\t<transp>");

                // An empty freight mode is written as 0.
                if (transp[0] == String.Empty)
                    arqNFe.WriteLine("\t\t\t<modFrete>0</modFrete>");
                else
                    arqNFe.WriteLine("\t\t\t<modFrete>" + transp[0] + "</modFrete>");
                // The carrier block appears only when the cleaned document in transp[1] is
                // non-empty; CNPJ or CPF is chosen by the same length rule as for the recipient.
                if (util.LimpaTexto(transp[1]) != String.Empty)
                {
                    arqNFe.WriteLine("\t\t\t<transporta>");
                    if (util.LimpaTexto(transp[1]).Length > 11)
                        arqNFe.WriteLine("\t\t\t\t<CNPJ>" + util.LimpaTexto(transp[1]) + "</CNPJ>");
                    else
                        arqNFe.WriteLine("\t\t\t\t<CPF>" + util.LimpaTexto(transp[1]) + "</CPF>");
                    arqNFe.WriteLine("\t\t\t\t<xNome>" + util.CortaTexto(util.LimpaTexto(transp[2]), 60) + "</xNome>");
                    arqNFe.WriteLine("\t\t\t\t<IE>" + util.LimpaTexto(transp[3]) + "</IE>");
                    arqNFe.WriteLine("\t\t\t\t<xEnder>" + util.LimpaTexto(transp[4]) + "</xEnder>");
                    arqNFe.WriteLine("\t\t\t\t<xMun>" + util.LimpaTexto(transp[5]) + "</xMun>");
                    arqNFe.WriteLine("\t\t\t\t<UF>" + transp[6] + "</UF>");
                    arqNFe.WriteLine("\t\t\t</transporta>");
                }

                // The vehicle block is gated on the cleaned plate in transp[7]; its UF comes from
                // transp[8].
                if (util.LimpaTexto(transp[7]) != String.Empty)
                {
                    arqNFe.WriteLine("\t\t\t<veicTransp>");
                    arqNFe.WriteLine("\t\t\t\t<placa>" + util.LimpaTexto(transp[7]) + "</placa>");
                    arqNFe.WriteLine("\t\t\t\t<UF>" + transp[8] + "</UF>");
                    arqNFe.WriteLine("\t\t\t</veicTransp>");
                }

                // The volume block is written when any of transp[9] to transp[14] is non-empty,
                // and each child is then written only if its own slot has a value; e.g. only
                // transp[14] = "12.5" writes vol containing just pesoB.
                if (transp[9] + transp[10] + transp[11] + transp[12] + transp[13] + transp[14] != String.Empty)
                {
                    arqNFe.WriteLine("\t\t\t<vol>");
                    if (transp[9] != String.Empty)
                        arqNFe.WriteLine("\t\t\t\t<qVol>" + transp[9] + "</qVol>");
                    if (transp[10] != String.Empty)
                        arqNFe.WriteLine("\t\t\t\t<esp>" + util.CortaTexto(transp[10], 60) + "</esp>");
                    if (transp[11] != String.Empty)
                        arqNFe.WriteLine("\t\t\t\t<marca>" + util.CortaTexto(transp[11], 60) + "</marca>");
                    if (transp[12] != String.Empty)
                        arqNFe.WriteLine("\t\t\t\t<nVol>" + transp[12] + "</nVol>");
                    // Weights use precision 3 with util.FormataValor.
                    if (transp[13] != String.Empty)
                        arqNFe.WriteLine("\t\t\t\t<pesoL>" + util.FormataValor(transp[13], 3) + "</pesoL>");
                    if (transp[14] != String.Empty)
                        arqNFe.WriteLine("\t\t\t\t<pesoB>" + util.FormataValor(transp[14], 3) + "</pesoB>");
                    arqNFe.WriteLine("\t\t\t</vol>");
                }

                arqNFe.WriteLine("\t\t</transp>");


                // Billing is written only when the net value cobr[2] is non-empty and not the
                // literal "0".
                if (cobr[2] != String.Empty && cobr[2] != "0")
                {
                    arqNFe.WriteLine("\t\t<cobr>");
                    arqNFe.WriteLine("\t\t\t<fat>");
                    arqNFe.WriteLine("\t\t\t\t<nFat>" + cobr[0] + "</nFat>");
                    arqNFe.WriteLine("\t\t\t\t<vOrig>" + util.FormataValor(cobr[1], 2) + "</vOrig>");
                    arqNFe.WriteLine("\t\t\t\t<vLiq>" + util.FormataValor(cobr[2], 2) + "</vLiq>");
                    arqNFe.WriteLine("\t\t\t</fat>");

                    // The installment lists are parallel ';'-separated strings; dVenc and vDup
                    // need at least as many entries as nDup, or indexing them throws
                    // IndexOutOfRangeException.
                    String[] nDup = cobr[3].Split(';');
                    String[] dVenc = cobr[4].Split(';');
                    String[] vDup = cobr[5].Split(';');

                    // The loop length comes from nDup alone; e.g. "001;002;" splits into three
                    // entries, and the empty third entry is skipped by the test below.
                    for (int x = 0; x < nDup.Length; x++)
                    {
                        if (nDup[x] != String.Empty)
                        {
                            arqNFe.WriteLine("\t\t\t<dup>");
                            arqNFe.WriteLine("\t\t\t\t<nDup>" + nDup[x] + "</nDup>");
                            arqNFe.WriteLine("\t\t\t\t<dVenc>" + dVenc[x] + "</dVenc>");
                            arqNFe.WriteLine("\t\t\t\t<vDup>" + util.FormataValor(vDup[x], 2) + "</vDup>");
                            arqNFe.WriteLine("\t\t\t</dup>");
                        }
                    }
                    arqNFe.WriteLine("\t\t</cobr>");
                }

                // infAdic is always written, even with both children empty.
                arqNFe.WriteLine("\t\t<infAdic>");
                // The fiscal note is trimmed and cut with 250 as the length argument; the
                // complementary note is cut with 5000.
                if (infAdic[0].Trim() != String.Empty)
                    arqNFe.WriteLine("\t\t\t<infAdFisco>" + util.CortaTexto(infAdic[0].Trim(), 250) + "</infAdFisco>");
                if (infAdic[1].Trim() != String.Empty)
                    arqNFe.WriteLine("\t\t\t<infCpl>" + util.CortaTexto(infAdic[1].Trim(), 5000) + "</infCpl>");
                arqNFe.WriteLine("\t\t</infAdic>");

                //--> Tag de Exportação
                if (dest[15].Trim() != String.Empty)
                {
                    // The export block is gated on dest[15] after trimming and is placed after
                    // infAdic, reading dest[15] and dest[16] untrimmed.
                    arqNFe.WriteLine("<exporta>");
                    arqNFe.WriteLine("  <UFEmbarq>" + dest[15] + "</UFEmbarq>");
                    arqNFe.WriteLine("  <xLocEmbarq>" + dest[16] + "</xLocEmbarq>");
                    arqNFe.WriteLine("</exporta>");
                }

                //-->Tag de Compras
                if (dest[17].Trim() != String.Empty)
                {
                    // The purchase block is gated on dest[17] and reads dest[17] to dest[19].
                    arqNFe.WriteLine("<compra>");
                    arqNFe.WriteLine("   <xNEmp>" + dest[17] + "</xNEmp>");
                    arqNFe.WriteLine("   <xPed>" + dest[18] + "</xPed>");
                    arqNFe.WriteLine("   <xCont>" + dest[19] + "</xCont>");
                    arqNFe.WriteLine("</compra>");
                }

                arqNFe.WriteLine("	</infNFe>");
                arqNFe.WriteLine("</NFe>");
            }
            catch (Exception erro)
            {
                // The error is shown and rethrown; the partly written file stays on disk, because
                // the finally block only closes it.
                MessageBox.Show("Erro inesperado ao gerar NF-e" + "\r\n" + erro.Message, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                throw;
            }
            finally
            {
                // Closing the writer flushes the file before any signing; the registry key is
                // closed here on both success and failure.
                arqNFe.Close();
                arqNFe.Dispose();
                chaveNFe.Close();
            }

            // Signing runs only after the file is closed and only when it exists;
            // AssinarArquivoXML reports its own errors and does not throw, so the key is returned
            // even if signing failed.
            if (assinar)
                if (File.Exists(pathArquivo))
                    AssinarArquivoXML(pathArquivo, "infNFe");

            // The returned value is "NFe" plus 44 key digits, i.e. the Id attribute used above.
            return chaveAcessoNFe;

        }

        /// <summary>
        /// Passes the certificate serial number from NoSerieCertificado to util and returns its
        /// answer unchanged.
        /// </summary>
        public String DataValidadeCertificado()
        {
            util cNFe = new util(ChaveRegistro);
            RegistryKey chaveNFe = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);

            return cNFe.DataValidadeCertificado(chaveNFe.GetValue("NoSerieCertificado").ToString());
        }

        /// <summary>
        /// Signs the element named by tagURI in the given file through util.AssinarXML with the
        /// configured certificate serial. GeraNFe passes infNFe, NfeInutilizacao infInut,
        /// NfeCancelamento infCanc and the two event writers infEvento. Any exception is shown and
        /// swallowed, so an empty string is returned on failure.
        /// </summary>
        public String AssinarArquivoXML(String pathArquivo, String tagURI)
        {
            util cNFe = new util(ChaveRegistro);
            RegistryKey chaveNFe = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);

            String resposta = String.Empty;

            try
            {

                resposta = cNFe.AssinarXML(pathArquivo, chaveNFe.GetValue("NoSerieCertificado").ToString(), tagURI);

            }
            catch (Exception erro)
            {
                MessageBox.Show("Erro 95 - AssinarXMLNFe." + "\r\n" + erro.Message + "\r\n" + pathArquivo, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                chaveNFe.Close();
            }

            return resposta;
        }

        /// <summary>
        /// Does not validate anything itself: it reads retValidacao.txt under retornos into nfeErro
        /// objects and deletes the file. With ret true, or when the file does not exist, it returns
        /// null.
        /// </summary>
        public List<nfeErro> ValidarArquivoXMLNew(String pathArquivo, String schema, bool ret)
        {
            util cNFe = new util(ChaveRegistro);
            RegistryKey chaveNFe = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);

            string colErr = string.Empty;
            string erroCod = string.Empty;
            string erroDesc = string.Empty;
            string erroPath = string.Empty;
            pListaErros = null;
            try
            {

                String arquivoRetorno =
                    (chaveNFe.GetValue("PathPrincipal").ToString() == string.Empty ? System.Windows.Forms.Application.StartupPath : chaveNFe.GetValue("PathPrincipal").ToString())
                    + "\\" + ChaveRegistro + "\\retornos" + "\\retValidacao.txt";

                if (ret == false)
                {
                    if ((File.Exists(arquivoRetorno)))
                    {
                        StreamReader arqr_NFE = new StreamReader(arquivoRetorno);
                        StringBuilder conteudo = new StringBuilder();

                        pListaErros = new List<nfeErro>();

                        // Each pass consumes three lines as column, code and description, each
                        // with "\r\n" appended; the path is always empty. If the line count is not
                        // a multiple of three, ReadLine returns null and null plus "\r\n" is just
                        // "\r\n", e.g. seven lines give three entries, the last with code and
                        // description of "\r\n" only.
                        while (arqr_NFE.Peek() >= 0)
                        {
                            colErr = arqr_NFE.ReadLine() + "\r\n";
                            erroCod = arqr_NFE.ReadLine() + "\r\n";
                            erroDesc = arqr_NFE.ReadLine() + "\r\n";
                            erroPath = string.Empty;

                            pListaErros.Add(new nfeErro(colErr, erroCod, erroDesc, erroPath));
                        }
                        arqr_NFE.Close();

                        // Deleting the file after reading means the next call only sees results
                        // written after this one.
                        File.Delete(arquivoRetorno);
                    }
                }
            }
            catch (Exception erro)
            {
                MessageBox.Show("Erro 96 - ValidarArquivoXML." + "\r\n" + erro.Message + "\r\n" + pathArquivo + "#" + schema, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                chaveNFe.Close();
            }

            return pListaErros;
        }

        /// <summary>
        /// Validates the file against a schema through util.ValidarXML and returns its result; any
        /// exception is shown and the method returns false.
        /// </summary>
        public Boolean ValidarArquivoXML(String pathArquivo, String schema)
        {
            util cNFe = new util(ChaveRegistro);
            RegistryKey chaveNFe = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);

            Boolean valida = false;
            string CompletarPath;

            CompletarPath = (chaveNFe.GetValue("PathPrincipal").ToString() == string.Empty ? System.Windows.Forms.Application.StartupPath : chaveNFe.GetValue("PathPrincipal").ToString());
            try
            {
                // The schema path is base + "\" + the Schemas registry value + schema with no
                // separator added between the last two, e.g. Schemas "schemas\" and schema
                // "nfe.xsd" under base C:\app give C:\app\schemas\nfe.xsd, so Schemas must end
                // with a backslash.
                valida = cNFe.ValidarXML(pathArquivo, ( CompletarPath + "\\" + chaveNFe.GetValue("Schemas").ToString() + schema));
            }
            catch (Exception erro)
            {
                MessageBox.Show("Erro 96 - ValidarArquivoXML." + "\r\n" + erro.Message + "\r\n" + pathArquivo + "#" + schema, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                chaveNFe.Close();
            }

            return valida;
        }

        /// <summary>
        /// Concatenates one or more signed invoice files into a single enviNFe batch file, renames
        /// each source file into a batch-specific name, and returns the batch file path.
        /// </summary>
        public String GerarLote(String pathNFe, int idLote)
        {
            RegistryKey chaveNFe = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);
            // The batch number is zero-padded to 12 digits, e.g. idLote 42 gives
            // lotes\000000000042-env-lot.xml; the lotes folder must already exist.
            String pathLote = (chaveNFe.GetValue("PathPrincipal").ToString() == string.Empty ? System.Windows.Forms.Application.StartupPath : chaveNFe.GetValue("PathPrincipal").ToString())
                        + "\\" + ChaveRegistro + "\\lotes" + "\\" + String.Format("{0:D12}", idLote) + "-env-lot.xml";

            // An existing batch with the same number is removed first, so reusing a number
            // replaces the earlier batch.
            if (File.Exists(pathLote))
                File.Delete(pathLote);

            StreamWriter arqNFeLote = new StreamWriter(pathLote);
            try
            {
                StringBuilder loteNFe = new StringBuilder();
                loteNFe.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                // Registry value names are not case-sensitive on Windows, so "verProc" reads the
                // same value as "VerProc" in GeraNFe.
                loteNFe.Append("<enviNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + chaveNFe.GetValue("verProc") + "\">");
                loteNFe.Append("<idLote>" + String.Format("{0:D12}", idLote) + "</idLote>");
                // indSinc is fixed at 0 for every batch.
                loteNFe.Append("<indSinc>0</indSinc>");

                String[] arqNFe;
                // pathNFe is a ';'-separated list; empty entries, such as after a trailing ';',
                // are skipped.
                arqNFe = pathNFe.Split(';');

                for (int i = 0; i < arqNFe.Length; i++)
                {
                    if (arqNFe[i] != String.Empty)
                    {
                        // An absent file is only reported in a message box; the batch is still
                        // written with the remaining files.
                        if (!File.Exists(arqNFe[i]))
                            MessageBox.Show("Arquivo NF-e Inexistente " + "\r\n" + arqNFe[i], "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        else
                        {
                            StreamReader arqr_NFE = new StreamReader(arqNFe[i]);

                            try
                            {
                                // Lines are appended without line breaks, and each must be at
                                // least 38 characters long or Remove throws an
                                // ArgumentOutOfRangeException, which the catch below shows and
                                // rethrows.
                                while (!arqr_NFE.EndOfStream)
                                    loteNFe.Append(arqr_NFE.ReadLine().Remove(0, 38));
                            }
                            finally
                            {
                                arqr_NFE.Close();
                            }

                            // The source is renamed by replacing "assinado.xml" with the batch
                            // suffix, e.g. X-assinado.xml becomes X-000000000042-env-lot.xml; an
                            // existing target is deleted first because File.Move throws when the
                            // destination exists.
                            if (File.Exists(arqNFe[i].Replace("assinado.xml", String.Format("{0:D12}", idLote) + "-env-lot.xml")))
                                File.Delete(arqNFe[i].Replace("assinado.xml", String.Format("{0:D12}", idLote) + "-env-lot.xml"));

                            File.Move(arqNFe[i], arqNFe[i].Replace("assinado.xml", String.Format("{0:D12}", idLote) + "-env-lot.xml"));
                        }
                    }
                }

                loteNFe.Append("</enviNFe>");

                // WriteLine with the StringBuilder writes its ToString, so the whole batch is one
                // line followed by a line break.
                arqNFeLote.WriteLine(loteNFe);
            }
            catch (Exception erro)
            {
                MessageBox.Show("Erro inesperado ao tentar gerar arquivo de Lote. " + "\r\n" + erro.Message, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                throw;
            }
            finally
            {
                arqNFeLote.Close();
                chaveNFe.Close();
            }

            // Only reached when no exception was rethrown; the returned path points at the batch
            // just written.
            return pathLote;
        }

        /// <summary>
        /// Queries the service status through util, passing the IBGE state code, environment,
        /// certificate serial, the NfeStatusServico registry value and the trace flag; on failure
        /// it shows the error and returns an empty string.
        /// </summary>
        public String NfeStatusServico()
        {
            util cNFe = new util(ChaveRegistro);
            RegistryKey chaveNFe = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);

            String retorno = String.Empty;

            try
            {
                // The trace flag is true only when AtivaTrace is exactly "1"; any other text turns
                // tracing off.
                retorno = cNFe.NfeStatusServico(util.CodUFIBGE(chaveNFe.GetValue("UnidadeFederada").ToString()).ToString(),
                                                chaveNFe.GetValue("Ambiente").ToString(),
                                                chaveNFe.GetValue("NoSerieCertificado").ToString(),
                                                chaveNFe.GetValue("NfeStatusServico").ToString(),
                                                chaveNFe.GetValue("AtivaTrace").ToString() == "1");


            }
            catch (Exception erro)
            {
                MessageBox.Show("Erro 90 - NfeStatusServico." + "\r\n" + erro.Message, 
                                "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                chaveNFe.Close();
            }

            return retorno;
        }

        /// <summary>
        /// Writes and signs a number-range inutilization request, then sends the signed copy
        /// through util; returns util's answer or a message text.
        /// </summary>
        public String NfeInutilizacao(String ano, String nNFIni, String nNFFin, String xJust)
        {
            String retorno = String.Empty;

            // The justification is checked before the registry is opened, so e.g. a 14-character
            // text returns this message without touching any file.
            if (xJust.Length < 15)
                retorno = "A justificativa deve ter no mínimo 15 caracteres.";
            else
            {

                RegistryKey chaveNFe = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);

                // The Id is "ID" + state code + two characters from ano via
                // util.CortaTextoEsquerda + cleaned CNPJ + model (2 digits) + series (3) + first
                // and last number (9 each); e.g. series 1 and range 10 to 12 contribute 001,
                // 000000010 and 000000012.
                String id = "ID" +
                            util.CodUFIBGE(chaveNFe.GetValue("UnidadeFederada").ToString()) +
                            util.CortaTextoEsquerda(ano, 2) +
                            util.LimpaTexto(chaveNFe.GetValue("CNPJ").ToString()) +
                            String.Format("{0:D2}", Convert.ToInt32(chaveNFe.GetValue("modelo").ToString())) +
                            String.Format("{0:D3}", Convert.ToInt32(chaveNFe.GetValue("serie").ToString())) +
                            String.Format("{0:D9}", Convert.ToInt32(nNFIni)) +
                            String.Format("{0:D9}", Convert.ToInt32(nNFFin));

                // The request file name is the Id followed by "-ped-inu.xml" under arquivos.
                String arqXML = (chaveNFe.GetValue("PathPrincipal").ToString() == string.Empty ? System.Windows.Forms.Application.StartupPath : chaveNFe.GetValue("PathPrincipal").ToString())
                    + "\\" + ChaveRegistro + "\\arquivos" + "\\" + id + "-ped-inu.xml";

                try
                {
                    StreamWriter arqNFe = new StreamWriter(arqXML, false);  // arq = arquivo
                    try
                    {
                        arqNFe.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                        // A configured version of "1.10" is written as "1.07" in the request; any
                        // other value is written as configured.
                        arqNFe.WriteLine("<inutNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + (chaveNFe.GetValue("verProc").ToString() == "1.10" ? "1.07" : chaveNFe.GetValue("verProc").ToString()) + "\">");
                        arqNFe.WriteLine("<infInut Id=\"" + id + "\">");
                        arqNFe.WriteLine("<tpAmb>" + chaveNFe.GetValue("Ambiente").ToString() + "</tpAmb>");
                        arqNFe.WriteLine("<xServ>INUTILIZAR</xServ>");
                        arqNFe.WriteLine("<cUF>" + util.CodUFIBGE(chaveNFe.GetValue("UnidadeFederada").ToString()) + "</cUF>");
                        arqNFe.WriteLine("<ano>" + util.CortaTextoEsquerda(ano, 2) + "</ano>");
                        arqNFe.WriteLine("<CNPJ>" + util.LimpaTexto(chaveNFe.GetValue("CNPJ").ToString()) + "</CNPJ>");
                        arqNFe.WriteLine("<mod>" + String.Format("{0:D2}", Convert.ToInt32(chaveNFe.GetValue("modelo").ToString())) + "</mod>");
                        // The series tag is written as stored, while the Id uses three digits,
                        // e.g. "1" here and 001 in the Id.
                        arqNFe.WriteLine("<serie>" + chaveNFe.GetValue("serie").ToString() + "</serie>");
                        arqNFe.WriteLine("<nNFIni>" + nNFIni + "</nNFIni>");
                        arqNFe.WriteLine("<nNFFin>" + nNFFin + "</nNFFin>");
                        // The justification is cleaned but not cut to a maximum length.
                        arqNFe.WriteLine("<xJust>" + util.LimpaTexto(xJust) + "</xJust>");
                        arqNFe.WriteLine("</infInut></inutNFe>");
                    }
                    finally
                    {
                        arqNFe.Close();
                    }

                    AssinarArquivoXML(arqXML, "infInut");
                    // AssinarArquivoXML closes its own handle on this key, which on Mono closes this one too.
                    chaveNFe = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);

                    // The signed copy is expected under arquivos\assinado with the name ending in
                    // "-ped-inu-assinado.xml"; the send only happens when that file exists.
                    String pathAssinado = (chaveNFe.GetValue("PathPrincipal").ToString() == string.Empty ? System.Windows.Forms.Application.StartupPath : chaveNFe.GetValue("PathPrincipal").ToString()) + "\\" + ChaveRegistro + "\\arquivos\\assinado" + "\\" +
                                           id + "-ped-inu-assinado.xml";

                    if (File.Exists(pathAssinado))
                    {
                        util cNFe = new util(ChaveRegistro);
                        // The sending call receives the certificate serial, the NfeInutilizacao
                        // registry value, the signed path and the trace flag.
                        retorno = cNFe.NfeInutilizacao(chaveNFe.GetValue("NoSerieCertificado").ToString(),
                                                        chaveNFe.GetValue("NfeInutilizacao").ToString(),
                                                        pathAssinado,
                                                        chaveNFe.GetValue("AtivaTrace").ToString() == "1");
                    }
                    else
                    {
                        // When the signed copy is absent, the message is both returned and shown.
                        retorno = "Arquivo assinado não localizado." + "\r\n" + pathAssinado;
                        MessageBox.Show(retorno, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                }
                catch (Exception erro)
                {
                    // On an exception retorno keeps whatever value it had, which is empty unless
                    // the send already returned.
                    MessageBox.Show("Erro 91 - NFeInutilizacao." + "\r\n" + erro.Message + "\r\n" + id + "#" + xJust, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                finally
                {
                    chaveNFe.Close();
                }
            }
            return retorno;
        }

        /// <summary>
        /// Queries the result of a batch receipt number through util; on failure it returns the
        /// text "Erro 98" instead of a reply.
        /// </summary>
        public String NfeRetRecepcao(String nRec)
        {
            util cNFe = new util(ChaveRegistro);
            RegistryKey chaveNFe = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);

            String resposta = String.Empty;

            try
            {
                // Arguments are environment, certificate serial, the NfeRetRecepcao registry
                // value, the receipt number and the trace flag, in that order.
                resposta = cNFe.NfeRetRecepcao(chaveNFe.GetValue("Ambiente").ToString(),
                                               chaveNFe.GetValue("NoSerieCertificado").ToString(),
                                               chaveNFe.GetValue("NfeRetRecepcao").ToString(),
                                               nRec,
                                               chaveNFe.GetValue("AtivaTrace").ToString() == "1");
            }
            catch (Exception erro)
            {
                MessageBox.Show("Erro 98 - NfeRetRecepcao." + "\r\n" + erro.Message + "\r\n" + nRec.ToString(), "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                resposta = "Erro 98";
            }
            finally
            {
                chaveNFe.Close();
            }

            return resposta;
        }
        
        /// <summary>
        /// Sends a batch file, such as the one returned by GerarLote, through util.NfeRecepcao;
        /// returns "Erro 94" on any exception.
        /// </summary>
        public String NfeRecepcao(String pathLoteXML)
        {
           util cNFe = new util(ChaveRegistro);
            RegistryKey chaveNFe = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);

            String resposta = String.Empty;

            try
            {
                resposta = cNFe.NfeRecepcao(chaveNFe.GetValue("NoSerieCertificado").ToString(), chaveNFe.GetValue("NfeRecepcao").ToString(), pathLoteXML,
                            chaveNFe.GetValue("AtivaTrace").ToString() == "1");
            }
            catch (Exception erro)
            {
                MessageBox.Show("Erro 94 - NFeRecepcao." + "\r\n" + erro.Message + "\r\n" + pathLoteXML, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                resposta = "Erro 94";
            }
            finally
            {
                chaveNFe.Close();
            }

            return resposta;
        }

        /// <summary>
        /// Queries an invoice by access key using the NfeConsultaProtocolo registry value; returns
        /// "Erro 93" on any exception.
        /// </summary>
        public String NfeConsulta(String chNFe)
        {
            util cNFe = new util(ChaveRegistro);
            RegistryKey chaveNFe = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);

            String resposta = String.Empty;

            try
            {
                resposta = cNFe.NfeConsulta(chaveNFe.GetValue("Ambiente").ToString(), chaveNFe.GetValue("NoSerieCertificado").ToString(),
                            chaveNFe.GetValue("NfeConsultaProtocolo").ToString(), chNFe, chaveNFe.GetValue("AtivaTrace").ToString() == "1");
            }
            catch (Exception erro)
            {
                MessageBox.Show("Erro 93 - NFeConsulta." + "\r\n" + erro.Message + "\r\n" + chNFe, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                resposta = "Erro 93";
            }
            finally
            {
                chaveNFe.Close();
            }

            return resposta;
        }

        /// <summary>
        /// Writes and signs a cancNFe request, then sends the signed copy through util; returns
        /// util's answer or "Erro 92".
        /// </summary>
        public String NfeCancelamento(String chNFe, String nProt, String xJust)
        {
            RegistryKey chaveNFe = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);
            // The request is arquivos\canc-<nProt>-<chNFe>.xml, and the signed copy sent below
            // must be arquivos\assinado\canc-<nProt>-<chNFe>-assinado.xml.
            String pathArqNFeCanc = (chaveNFe.GetValue("PathPrincipal").ToString() == string.Empty ? System.Windows.Forms.Application.StartupPath : chaveNFe.GetValue("PathPrincipal").ToString())
              + "\\" + ChaveRegistro + "\\arquivos" + "\\" + "canc-" + nProt + "-" + chNFe + ".xml";

            String resposta = String.Empty;

            try
            {
                StreamWriter arqNFeCanc = new StreamWriter(pathArqNFeCanc, false);
                try
                {
                    arqNFeCanc.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                    // Uses the same "1.10" to "1.07" version mapping as NfeInutilizacao.
                    arqNFeCanc.WriteLine("<cancNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + (chaveNFe.GetValue("verProc").ToString() == "1.10" ? "1.07" : chaveNFe.GetValue("verProc").ToString()) + "\">");
                    arqNFeCanc.WriteLine("<infCanc Id=\"ID" + chNFe + "\">");
                    arqNFeCanc.WriteLine("<tpAmb>" + chaveNFe.GetValue("Ambiente").ToString() + "</tpAmb>");
                    arqNFeCanc.WriteLine("<xServ>CANCELAR</xServ>");
                    arqNFeCanc.WriteLine("<chNFe>" + chNFe + "</chNFe>");
                    arqNFeCanc.WriteLine("<nProt>" + nProt + "</nProt>");
                    // The justification is cleaned and cut with 250 as the length argument.
                    arqNFeCanc.WriteLine("<xJust>" + util.CortaTexto(util.LimpaTexto(xJust), 250) + "</xJust>");
                    arqNFeCanc.WriteLine("</infCanc></cancNFe>");
                }
                finally
                {
                    arqNFeCanc.Close();
                }

                AssinarArquivoXML(pathArqNFeCanc, "infCanc");
                // AssinarArquivoXML closes its own handle on this key, which on Mono closes this one too.
                chaveNFe = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);

                util cNFe = new util(ChaveRegistro);
               // The signed path is built by naming convention and handed over without checking
               // that it exists.
               resposta = cNFe.NfeCancelamento(chaveNFe.GetValue("Ambiente").ToString(), 
                    chaveNFe.GetValue("NoSerieCertificado").ToString(), chaveNFe.GetValue("NfeCancelamento").ToString(),
                    (chaveNFe.GetValue("PathPrincipal").ToString() == string.Empty ? System.Windows.Forms.Application.StartupPath : chaveNFe.GetValue("PathPrincipal").ToString()) + "\\" + 
                    ChaveRegistro + "\\arquivos" + "\\assinado" + "\\" + "canc-" + nProt + "-" + chNFe + "-assinado.xml",
                    chaveNFe.GetValue("AtivaTrace").ToString() == "1");
            }
            catch (Exception erro)
            {
                MessageBox.Show("Erro 92 - NFeCancelamento." + "\r\n" + erro.Message + "\r\n" + chNFe + "#" + nProt + "#" + xJust, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                resposta = "Erro 92";
            }
            finally
            {
                chaveNFe.Close();
            }

            return resposta;
        }

        /// <summary>
        /// Writes and signs a cancellation event (type 110111) but does not send it; the signed
        /// file is later wrapped by GerarLoteEvento and sent by NfeRecepcaoEvento. Returns an empty
        /// string on success and "Erro 92" on failure.
        /// </summary>
        public String NfeCancelamentoEvento(String chNFe, int idLote, int idSeqEvento, String strFuso, String nProt, String xJust)
        {
            RegistryKey chaveNFe = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);
            // The file name embeds idLote as two digits, e.g. 3 gives ...03-EventoNfe.xml, and
            // GerarLoteEvento looks for the signed copy by the same pattern, so the same idLote
            // and code 110111 must be passed there.
            String pathArqNFeCanc = (chaveNFe.GetValue("PathPrincipal").ToString() == string.Empty ? System.Windows.Forms.Application.StartupPath : chaveNFe.GetValue("PathPrincipal").ToString())
                + "\\" + ChaveRegistro + "\\arquivos" + "\\" + "110111-" + chNFe + String.Format("{0:D2}", idLote) + "-EventoNfe.xml";

            String resposta = String.Empty;

            try
            {
                StreamWriter arqNFeCanc = new StreamWriter(pathArqNFeCanc, false);
                try
                {
                    // No XML declaration is written for event files, unlike the invoice and the
                    // inutilization and cancellation requests.
                    arqNFeCanc.WriteLine("<evento versao=\"1.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                    // The event Id uses the sequence number, not idLote, padded to two digits,
                    // e.g. sequence 1 gives ID110111 + key + 01.
                    arqNFeCanc.WriteLine("<infEvento Id=\"ID110111" + chNFe + String.Format("{0:D2}", idSeqEvento) + "\">");
                    // cOrgao comes from the UnidadeFederadaCodigo registry value, a different
                    // value from the UnidadeFederada passed to util.CodUFIBGE elsewhere.
                    arqNFeCanc.WriteLine("<cOrgao>" + chaveNFe.GetValue("UnidadeFederadaCodigo").ToString() + "</cOrgao>");
                    arqNFeCanc.WriteLine("<tpAmb>" + chaveNFe.GetValue("Ambiente").ToString() + "</tpAmb>");
                    // The CNPJ is written as stored in the registry, without the util.LimpaTexto
                    // cleaning GeraNFe applies.
                    arqNFeCanc.WriteLine("<CNPJ>" + chaveNFe.GetValue("CNPJ").ToString() + "</CNPJ>");
                    arqNFeCanc.WriteLine("<chNFe>" + chNFe + "</chNFe>");
                    // The event time is the local clock formatted to seconds with the caller's
                    // offset appended, so strFuso must be a complete suffix such as "-03:00".
                    arqNFeCanc.WriteLine("<dhEvento>" + System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + strFuso + "</dhEvento>");
                    arqNFeCanc.WriteLine("<tpEvento>110111</tpEvento>");
                    arqNFeCanc.WriteLine("<nSeqEvento>" + idSeqEvento.ToString() + "</nSeqEvento>");
                    arqNFeCanc.WriteLine("<verEvento>1.00</verEvento>");
                    arqNFeCanc.WriteLine("<detEvento versao=\"1.00\">");
                    arqNFeCanc.WriteLine("<descEvento>Cancelamento</descEvento>");
                    arqNFeCanc.WriteLine("<nProt>" + nProt + "</nProt>");
                    arqNFeCanc.WriteLine("<xJust>" + util.CortaTexto(util.LimpaTexto(xJust), 250) + "</xJust>");
                    arqNFeCanc.WriteLine("</detEvento>");
                    arqNFeCanc.WriteLine("</infEvento>");
                    arqNFeCanc.WriteLine("</evento>");
                }
                finally
                {
                    arqNFeCanc.Close();
                }

                AssinarArquivoXML(pathArqNFeCanc, "infEvento");
            }
            catch (Exception erro)
            {
                MessageBox.Show("Erro 92 - NFeCancelamento." + "\r\n" + erro.Message + "\r\n" + chNFe + "#" + nProt + "#" + xJust, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                resposta = "Erro 92";
            }
            finally
            {
                chaveNFe.Close();
            }

            return resposta;
        }

        /// <summary>
        /// Sends an event batch through util.NfeEvento, passing codigoEvento along; returns "Erro
        /// 94" on any exception.
        /// </summary>
        public String NfeRecepcaoEvento(String pathLoteXML, String codigoEvento)
        {
            util cNFe = new util(ChaveRegistro);
            RegistryKey chaveNFe = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);

            String resposta = String.Empty;

            try
            {
                resposta = cNFe.NfeEvento(chaveNFe.GetValue("NoSerieCertificado").ToString(), chaveNFe.GetValue("NfeRecepcaoEvento").ToString(), pathLoteXML,
                            chaveNFe.GetValue("AtivaTrace").ToString() == "1", codigoEvento);
            }
            catch (Exception erro)
            {
                MessageBox.Show("Erro 94 - NFeRecepcao." + "\r\n" + erro.Message + "\r\n" + pathLoteXML, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                resposta = "Erro 94";
            }
            finally
            {
                chaveNFe.Close();
            }

            return resposta;
        }

        /// <summary>
        /// Métod0 para adição do evento de Carta de Correção, conforme: NTI 2012.002
        /// </summary>
        public String NfeCartaDeCorrecao(String chNFe, int idLote, String xCorrecao, int sequencialCCe, String strFuso)
        {
            // Writes and signs a correction-letter event (type 110110) but does not send it;
            // returns "ok" on success and "Erro" on failure.
            RegistryKey chaveNFe = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);
            String pathArqNFeCorrecao = (chaveNFe.GetValue("PathPrincipal").ToString() == string.Empty ? System.Windows.Forms.Application.StartupPath : chaveNFe.GetValue("PathPrincipal").ToString())
                                        + "\\" + ChaveRegistro + "\\arquivos" + "\\" + "110110-" + chNFe + String.Format("{0:D2}", idLote) + "-EventoNfe.xml";

            // verProcEvento supplies the versao attributes and verEvento of this document, and
            // must exist in the registry or ToString throws before the try block.
            String cverProcEvento = chaveNFe.GetValue("verProcEvento").ToString();
            String resposta = "ok";

            try
            {
                System.IO.StreamWriter arqNFeCorrecao = new System.IO.StreamWriter(pathArqNFeCorrecao, false);
                try
                {
                    arqNFeCorrecao.WriteLine("<evento versao=\"" + cverProcEvento + "\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                    // The Id ends with sequencialCCe as two digits, while the file name above ends
                    // with idLote; the two numbers are independent.
                    arqNFeCorrecao.WriteLine("<infEvento Id=\"ID110110" + chNFe + String.Format("{0:D2}", sequencialCCe) + "\">");
                    arqNFeCorrecao.WriteLine("<cOrgao>" + chaveNFe.GetValue("UnidadeFederadaCodigo").ToString() + "</cOrgao>");
                    arqNFeCorrecao.WriteLine("<tpAmb>" + chaveNFe.GetValue("Ambiente").ToString() + "</tpAmb>");
                    arqNFeCorrecao.WriteLine("<CNPJ>" + chaveNFe.GetValue("CNPJ").ToString() + "</CNPJ>");
                    arqNFeCorrecao.WriteLine("<chNFe>" + chNFe + "</chNFe>");
                    arqNFeCorrecao.WriteLine("<dhEvento>" + System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + strFuso + "</dhEvento>");
                    arqNFeCorrecao.WriteLine("<tpEvento>110110</tpEvento>");
                    arqNFeCorrecao.WriteLine("<nSeqEvento>" + sequencialCCe.ToString() + "</nSeqEvento>");
                    arqNFeCorrecao.WriteLine("<verEvento>" + cverProcEvento + "</verEvento>");
                    arqNFeCorrecao.WriteLine("<detEvento versao=\"" + cverProcEvento + "\">");
                    arqNFeCorrecao.WriteLine("<descEvento>Carta de Correção</descEvento>");
                    // The correction text is XML-escaped with SecurityElement.Escape, so
                    // characters such as & and < are written as entities; other fields in this
                    // file are not escaped.
                    arqNFeCorrecao.WriteLine("<xCorrecao>" + System.Security.SecurityElement.Escape(xCorrecao) + "</xCorrecao>");
                    // Fixed text written verbatim, not taken from any parameter.
                    arqNFeCorrecao.WriteLine("<xCondUso>A Carta de Correcao e disciplinada pelo paragrafo 1o-A do art. 7o do Convenio S/N, de 15 de dezembro de 1970 e pode ser utilizada para regularizacao de erro ocorrido na emissao de documento fiscal, desde que o erro nao esteja relacionado com: I - as variaveis que determinam o valor do imposto tais como: base de calculo, aliquota, diferenca de preco, quantidade, valor da operacao ou da prestacao; II - a correcao de dados cadastrais que implique mudanca do remetente ou do destinatario; III - a data de emissao ou de saida.</xCondUso>");
                    arqNFeCorrecao.WriteLine("</detEvento>");
                    arqNFeCorrecao.WriteLine("</infEvento>");
                    arqNFeCorrecao.WriteLine("</evento>");
                }
                finally
                {
                    arqNFeCorrecao.Close();
                }

                AssinarArquivoXML(pathArqNFeCorrecao, "infEvento");
            }
            catch (Exception erro)
            {
                MessageBox.Show("Erro - NFeCartaCorrecao." + "\r\n" + erro.Message + "\r\n" + chNFe, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                resposta = "Erro";
            }
            finally
            {
                chaveNFe.Close();
            }

            return resposta;
        }

        /// <summary>
        /// Wraps one signed event file into an envEvento batch file under arquivos\assinado;
        /// returns "ok", or shows and rethrows any exception.
        /// </summary>
        public String GerarLoteEvento(String chNFe, int idLote, int sequencialEvento, String codigoEvento)
        {
            RegistryKey chaveNFe = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);
            String pathEventoAssinado = (chaveNFe.GetValue("PathPrincipal").ToString() == string.Empty ? System.Windows.Forms.Application.StartupPath : chaveNFe.GetValue("PathPrincipal").ToString()) + "\\" + 
                ChaveRegistro + "\\arquivos" + "\\assinado" + "\\" + codigoEvento + "-" + chNFe + String.Format("{0:D2}", idLote) + "-EventoNfe-assinado.xml";
            // The batch name combines code, key, sequence (2 digits) and idLote (12 digits), e.g.
            // code 110110, sequence 1 and idLote 7 give
            // 110110-<key>01000000000007-EventoNfe-env-lot.xml, while the signed source above uses
            // idLote as two digits (07).
            String pathLote = (chaveNFe.GetValue("PathPrincipal").ToString() == string.Empty ? System.Windows.Forms.Application.StartupPath : chaveNFe.GetValue("PathPrincipal").ToString())
                        + "\\" + ChaveRegistro + "\\arquivos" + "\\assinado\\" + codigoEvento + "-" + chNFe + String.Format("{0:D2}", sequencialEvento) + String.Format("{0:D12}", idLote) + "-EventoNfe-env-lot.xml";

            String cverProcEvento = chaveNFe.GetValue("verProcEvento").ToString();

            // An existing batch of the same name is replaced.
            if (File.Exists(pathLote))
                File.Delete(pathLote);

            StreamWriter arqNFeLote = new StreamWriter(pathLote);
            try
            {
                StringBuilder loteNFe = new StringBuilder();
                
                loteNFe.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                loteNFe.Append("<envEvento versao=\"" + cverProcEvento + "\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                // The idLote tag is padded to 15 digits, e.g. 7 gives 000000000000007, unlike the
                // 12 digits in the file name.
                loteNFe.Append("<idLote>" + String.Format("{0:D15}", idLote) + "</idLote>");

                // pathEventoAssinado holds a single path, so the split gives one entry and the
                // loop handles one file.
                String[] arqNFe = pathEventoAssinado.Split(';');

                for (int i = 0; i < arqNFe.Length; i++)
                {
                    if (arqNFe[i] != String.Empty)
                    {
                        if (!File.Exists(arqNFe[i]))
                            MessageBox.Show("Arquivo NF-e Inexistente " + "\r\n" + arqNFe[i], "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        else
                        {
                            StreamReader arqr_NFE = new StreamReader(arqNFe[i]);
                            // Unlike GerarLote, lines are appended whole, with no leading
                            // characters removed.
                            while (!arqr_NFE.EndOfStream)
                                loteNFe.Append(arqr_NFE.ReadLine());
                            arqr_NFE.Close();
                        }
                    }
                }

                loteNFe.Append("</envEvento>");

                arqNFeLote.WriteLine(loteNFe);
            }
            catch (Exception erro)
            {
                MessageBox.Show("Erro inesperado ao tentar gerar arquivo de Lote de Evento. " + "\r\n" + erro.Message, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                throw;
            }
            finally
            {
                arqNFeLote.Close();
                chaveNFe.Close();
            }

            // The return value is fixed; an absent source file only shows a message and still
            // returns "ok" with an empty batch.
            return "ok";
        }

        /// <summary>
        /// Computes the modulo-11 check digit of a digit string of at most 43 characters; a
        /// non-digit character makes Convert.ToInt32 throw a FormatException.
        /// </summary>
        private int DigitoModulo11(String chave)
        {
            // The 43 weights cycle from 2 to 9 and are applied starting from the rightmost digit.
            int[] pesos = {2,3,4,5,6,7,8,9,2,3,4,5,6,7,8,9,2,3,4,5,6,7,8,9,2,3,4,5,6,7,8,9,2,3,4,5,6,7,8,9,2,3,4}; 
            String inicial = chave;
            
            // The weight table has 43 entries, so a longer input would index past it; the 43-digit
            // access-key body is exactly the maximum.
            if (inicial.Length > 43)
                throw new Exception("Número não suportado pela função!");


            int soma = 0;
            int j = 0;
            // i walks the string right to left while j walks the weights left to right, e.g. "12"
            // gives 2*2 + 1*3 = 7.
            for (int i = inicial.Length - 1; i >= 0; i--)
            {
                soma = soma + (Convert.ToInt32(inicial[i].ToString()) * pesos[j]);
                j++;
            }

            // Since 10 ≡ -1 mod 11, (soma*10)%11 equals 11 minus soma%11, reduced mod 11; for soma
            // 7 this is 70 % 11 = 4.
            int mod = (soma * 10) % 11;

            int dv = mod;
            // A remainder of 10 (when soma%11 is 1) maps to 0; a remainder of 0 already gives 0.
            if (dv >= 10)
                dv = 0;
            
            return dv;
        }

        /// <summary>
        /// Builds the 43-digit access key body and appends its check digit; GeraNFe prefixes "NFe"
        /// to the result.
        /// </summary>
        public String ChaveAcessoNFe(String cUF, String dtEmissao, String cnpjEmissor,
                                               int modelo, int serie, int noNFe, int tpEmis, int codNum)
        {
           
            // Parts are the state code, four characters from index 2 of the cleaned date (e.g. a
            // cleaned 20120510 yields 1205), cleaned CNPJ, model (2 digits), series (3), number
            // (9), emission type (1) and numeric code (8); the D formats pad but never cut, so a
            // 10-digit number lengthens the key and DigitoModulo11 then throws.
            String chave = cUF +util.LimpaTexto(dtEmissao).Substring(2, 4) + util.LimpaTexto(cnpjEmissor) +
                           String.Format("{0:D2}", modelo) + String.Format("{0:D3}", serie) + String.Format("{0:D9}", noNFe) +
                           String.Format("{0:D1}", tpEmis) + String.Format("{0:D8}", codNum);

            // e.g. a body whose digit sum gives remainder 4 returns the body followed by "4".
            return chave + DigitoModulo11(chave).ToString();
        }

        /// <summary>
        /// Calls the native DANFE printer for an XML file and output path; the registry key is
        /// opened and closed but none of its values are read.
        /// </summary>
        public void NFeDanfe(String pathXML, String pathPDF, int tipoImp, bool formSeguranca)
        { 
            RegistryKey chaveNFe = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);

            try
            {
                // Both paths are prefixed with "x" before being passed, and the native bool result
                // is not used.
                ImprimeDanfe("x" + pathXML, "x" + pathPDF, tipoImp, formSeguranca);
                
            }
            finally
            {
                chaveNFe.Close();
            }
        }

        /// <summary>
        /// Merges the signed cancellation event with the reply file for the key into
        /// arquivos\procNFe\110111-&lt;key&gt;-procEventoNfe.xml and returns that path, or a
        /// message when either file is absent.
        /// </summary>
        public String DistribuicaoCancNFe(String chNFe, String nProt)
        {
            String retorno = String.Empty;

            RegistryKey chaveNFe = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);
            String pathNFe = (chaveNFe.GetValue("PathPrincipal").ToString() == string.Empty ? System.Windows.Forms.Application.StartupPath : chaveNFe.GetValue("PathPrincipal").ToString()) + "\\" + ChaveRegistro;
            // Finds signed cancellation events for the key with any idLote, e.g.
            // 110111-<key>01-EventoNfe-assinado.xml; arquivos\assinado must exist or
            // GetFileSystemEntries throws.
            String[] arqEnvCancEve = Directory.GetFileSystemEntries(pathNFe + "\\arquivos" + "\\assinado", "110111-" + chNFe + "*-EventoNfe-assinado.xml");

            // With no signed event the message is returned without a message box.
            if (arqEnvCancEve.Length==0)
                retorno = "Arquivo de NF-e não localizado.";
            else
            {
                // #### Verificação da existencia e autorização da NF-e - Resposta das verificações de eventos ###
                if (File.Exists(pathNFe + "\\retornos" + "\\110111-" + chNFe + "-retEvento.xml"))
                {
                    // #### Utilização do emitente da montagem da NF-e ####
                    XmlDocument cNFeLoteEven = new XmlDocument();
                    // The first entry returned by the search is used when several idLote variants
                    // exist.
                    cNFeLoteEven.Load(arqEnvCancEve[0].ToString());
                    XmlNodeList ListcNFeLoteEven = cNFeLoteEven.DocumentElement.ChildNodes;

                    // The first two child nodes of the signed event's root element are copied into
                    // the new evento element.
                    XmlNode cEvento = ListcNFeLoteEven.Item(0);
                    XmlNode infEvento = ListcNFeLoteEven.Item(1);

                    // #### Utilização da SEFAZ da montagem da NF-e ####
                    XmlDocument cNFeLoteEvenPro = new XmlDocument();
                    // The reply must be retornos\110111-<key>-retEvento.xml, and the child at
                    // index 6 of its root is copied as the event result.
                    cNFeLoteEvenPro.Load(pathNFe + "\\retornos" + "\\110111-" + chNFe + "-retEvento.xml");
                    XmlNodeList ListcNFeLoteEvenPro = cNFeLoteEvenPro.DocumentElement.ChildNodes;
                    XmlNode cEventoRetorno = ListcNFeLoteEvenPro.Item(6);

                    StringBuilder conteudo = new StringBuilder();
                    conteudo.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                    conteudo.Append("<procEventoNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.00\">");
                    conteudo.Append("<evento versao=\"1.00\">");
                    // The namespace declaration is removed from the first node's text so it takes
                    // the namespace of the enclosing procEventoNFe.
                    conteudo.Append(cEvento.OuterXml.ToString().Replace("xmlns=\"http://www.portalfiscal.inf.br/nfe\"", ""));
                    conteudo.Append(infEvento.OuterXml.ToString());
                    conteudo.Append("</evento>");
                    conteudo.Append(cEventoRetorno.OuterXml.ToString());
                    conteudo.Append("</procEventoNFe>");

                    // The procNFe folder must already exist; the file is overwritten on each call.
                    StreamWriter arqproNFe = new StreamWriter(pathNFe + "\\arquivos" + "\\procNFe" + "\\110111-" + chNFe + "-procEventoNfe.xml");
                    arqproNFe.Write(conteudo.ToString());
                    arqproNFe.Close();

                    retorno = pathNFe + "\\arquivos" + "\\procNFe" + "\\110111-" + chNFe + "-procEventoNfe.xml";
                }
                else
                {
                    // The reply file is looked up only after a signed event was found.
                    MessageBox.Show("Arquivos de cancelamento não localizado." + "\r\n", "Cancelamento NF-e", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    retorno = "Arquivo de processamento não encontrado. Consulte o processamento do cancelamento.";
                }
            }

            chaveNFe.Close();
            return retorno;
        }

        /// <summary>
        /// Same merge as DistribuicaoCancNFe for correction letters (110110), but the signed file
        /// is searched with an exact idLote of two digits and versions come from verProcEvento.
        /// </summary>
        public String DistribuicaoCCeNFe(String chNFe, String nProt, int idLote)
        {
            String retorno = String.Empty;

            RegistryKey chaveNFe = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);
            String pathNFe = (chaveNFe.GetValue("PathPrincipal").ToString() == string.Empty ? System.Windows.Forms.Application.StartupPath : chaveNFe.GetValue("PathPrincipal").ToString())
                + "\\" + ChaveRegistro;
            // With an exact pattern at most one file matches, e.g. idLote 2 looks for
            // 110110-<key>02-EventoNfe-assinado.xml.
            String[] arqEnvCancEve = Directory.GetFileSystemEntries(pathNFe + "\\arquivos" + "\\assinado", "110110-" + chNFe + String.Format("{0:D2}", idLote) + "-EventoNfe-assinado.xml");

            // Read before the existence check, so a missing verProcEvento value throws even when
            // no file is found.
            String cverProcEvento = chaveNFe.GetValue("verProcEvento").ToString();
            if (arqEnvCancEve.Length == 0)
                retorno = "Arquivo de NF-e não localizado.";
            else
            {
                // #### Verificação da existencia e autorização da NF-e - Resposta das verificações de eventos ###
                if (File.Exists(pathNFe + "\\retornos" + "\\110110-" + chNFe + "-retEvento.xml"))
                {
                    // #### Utilização do emitente da montagem da NF-e ####
                    XmlDocument cNFeLoteEven = new XmlDocument();
                    // The last entry of the search result is used here, while the cancellation
                    // variant uses the first.
                    cNFeLoteEven.Load(arqEnvCancEve[arqEnvCancEve.Length - 1].ToString());
                    XmlNodeList ListcNFeLoteEven = cNFeLoteEven.DocumentElement.ChildNodes;

                    XmlNode cEvento = ListcNFeLoteEven.Item(0);
                    XmlNode infEvento = ListcNFeLoteEven.Item(1);

                    // #### Utilização da SEFAZ da montagem da NF-e ####
                    XmlDocument cNFeLoteEvenPro = new XmlDocument();
                    cNFeLoteEvenPro.Load(pathNFe + "\\retornos" + "\\110110-" + chNFe + "-retEvento.xml");
                    XmlNodeList ListcNFeLoteEvenPro = cNFeLoteEvenPro.DocumentElement.ChildNodes;
                    XmlNode cEventoRetorno = ListcNFeLoteEvenPro.Item(6);

                    StringBuilder conteudo = new StringBuilder();
                    conteudo.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                    // Both versao attributes take the verProcEvento registry value.
                    conteudo.Append("<procEventoNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + cverProcEvento + "\">");
                    conteudo.Append("<evento versao=\"" + cverProcEvento + "\">");
                    conteudo.Append(cEvento.OuterXml.ToString().Replace("xmlns=\"http://www.portalfiscal.inf.br/nfe\"", ""));
                    conteudo.Append(infEvento.OuterXml.ToString());
                    conteudo.Append("</evento>");
                    conteudo.Append(cEventoRetorno.OuterXml.ToString());
                    conteudo.Append("</procEventoNFe>");

                    StreamWriter arqproNFe = new StreamWriter(pathNFe + "\\arquivos" + "\\procNFe" + "\\110110-" + chNFe + "-procEventoNfe.xml");
                    arqproNFe.Write(conteudo.ToString());
                    arqproNFe.Close();

                    retorno = pathNFe + "\\arquivos" + "\\procNFe" + "\\110110-" + chNFe + "-procEventoNfe.xml";
                }
                else
                {
                    MessageBox.Show("Arquivos de cancelamento não localizado." + "\r\n", "Cancelamento NF-e", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    retorno = "Arquivo de processamento não encontrado. Consulte o processamento do cancelamento.";
                }

            }

            chaveNFe.Close();
            return retorno;
        }

        /// <summary>
        /// Merges the signed invoice for an access key with its protocol from the batch reply of
        /// receipt nRec into arquivos\procNFe\&lt;key&gt;-procNFe.xml and returns that path, or a
        /// message text.
        /// </summary>
        public String DistribuicaoNFe(String chNFe, String nRec)
        {
            RegistryKey chaveNFe = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);
            String pathNFe = (chaveNFe.GetValue("PathPrincipal").ToString() == string.Empty ? System.Windows.Forms.Application.StartupPath : chaveNFe.GetValue("PathPrincipal").ToString()) 
                + "\\" + ChaveRegistro;
            // Matches every signed file whose name starts with NFe followed by the key.
            String[] arquivos = Directory.GetFileSystemEntries(pathNFe + "\\arquivos" + "\\assinado", "NFe" + chNFe + "*.xml");
            String retorno = String.Empty;

            
            if (arquivos.Length == 0)
                retorno = "Arquivo de NF-e não localizado.";
            else
            {
                String pathAssinado = String.Empty;
                // When several files match, the last one in the returned order is used.
                foreach (String arq in arquivos)
                    pathAssinado = arq;

                // #### Verificação da existencia e autorização da NF-e ###
                if (File.Exists(pathNFe + "\\retornos" + "\\" + nRec + "-pro-rec.xml"))
                {
                    XmlDocument cNFeLote = new XmlDocument();
                    // The reply file must be retornos\<nRec>-pro-rec.xml.
                    cNFeLote.Load(pathNFe + "\\retornos" + "\\" + nRec + "-pro-rec.xml");
                    XmlNodeList ListcNFeLote = cNFeLote.DocumentElement.ChildNodes;
                    // Starts from the child at index 6 and, scanning that index and every later
                    // one, keeps the last node whose inner XML contains the key's chNFe element;
                    // if none matches, index 6 is used. The test is > 0, so a match at the very
                    // start of the inner XML is not counted.
                    XmlNode cRetorno = ListcNFeLote.Item(6);
                    for (int i = 6; i < ListcNFeLote.Count; i++)
                    {
                        if (ListcNFeLote.Item(i).InnerXml.IndexOf("<chNFe>" + chNFe + "</chNFe>") > 0)
                            cRetorno = ListcNFeLote.Item(i);
                    }

                    String cprotNFe = cRetorno.InnerXml;
                    StringBuilder conteudo = new StringBuilder();
                    conteudo.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                    // The wrapper version comes from VerProc, the same value used for infNFe in
                    // GeraNFe.
                    conteudo.Append("<nfeProc xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + chaveNFe.GetValue("verProc") + "\">");
                    // #### Remoção dos 38 primeiros caracteres de cada linha do arquivo assinado ####
                    StreamReader arqr_NFE = new StreamReader(pathAssinado);

                    try
                    {
                        while (!arqr_NFE.EndOfStream)
                            conteudo.Append(arqr_NFE.ReadLine().Remove(0,38));
                    }
                    finally
                    {
                        arqr_NFE.Close();
                    }
                    
                    // The protocol content is wrapped in a new protNFe element with the VerProc
                    // version and the invoice namespace.
                    conteudo.Append("<protNFe versao=\"" + chaveNFe.GetValue("verProc") + "\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                    conteudo.Append(cRetorno.InnerXml);
                    conteudo.Append("</protNFe>");
                    conteudo.Append("</nfeProc>");

                    // The output is overwritten on each call; the procNFe folder must exist.
                    StreamWriter arqproNFe = new StreamWriter(pathNFe + "\\arquivos" + "\\procNFe" + "\\" + chNFe + "-procNFe.xml");
                    arqproNFe.Write(conteudo.ToString());
                    arqproNFe.Close();

                    retorno = pathNFe + "\\arquivos" + "\\procNFe" + "\\" + chNFe + "-procNFe.xml";
                }
                else
                {
                    MessageBox.Show("Arquivo de processamento de lote não localizado." + "\r\n" + pathNFe + "\\retornos" + "\\" + nRec + "-pro-rec.xml", "Distribuição NF-e", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    retorno = "Arquivo de processamento não encontrado. Consulte o processamento do lote.";
                }
            }

            chaveNFe.Close();
            return retorno;
        }

        /// <summary>
        /// Sends one plain-text email with an optional attachment using SMTP settings from the
        /// fixed registry key nfe\eMail; returns true on success, or shows the error and returns
        /// false.
        /// </summary>
        public Boolean EnviaEmail(String emailDest, String assunto, String msg, String pathFile)
        {
            // This key is fixed and opened read-only, so it does not follow ChaveRegistro; if it
            // is absent OpenSubKey returns null and the first GetValue throws inside the try.
            RegistryKey chaveEmail = Registry.CurrentUser.OpenSubKey("nfe\\eMail");

            try
            {
                System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient(chaveEmail.GetValue("ServidorSMTP").ToString());
                // SSL is enabled only when the SSL value is exactly "1".
                smtp.EnableSsl = chaveEmail.GetValue("SSL").ToString() == "1";
                // The same eMail value serves as the login name and the sender address.
                smtp.Credentials = new System.Net.NetworkCredential(chaveEmail.GetValue("eMail").ToString(), chaveEmail.GetValue("Senha").ToString());

                System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage();
                // Sender and From carry the same address and display name from NomeExibicao.
                mail.Sender = new System.Net.Mail.MailAddress(chaveEmail.GetValue("eMail").ToString(), chaveEmail.GetValue("NomeExibicao").ToString());
                mail.From = new System.Net.Mail.MailAddress(chaveEmail.GetValue("eMail").ToString(), chaveEmail.GetValue("NomeExibicao").ToString());
                // The recipient's display name is its address.
                mail.To.Add(new System.Net.Mail.MailAddress(emailDest, emailDest));
                mail.Subject = assunto;
                mail.Body = msg;
                mail.IsBodyHtml = false;
                mail.Priority = System.Net.Mail.MailPriority.Normal;

                // An attachment is added only for a non-null, non-empty path; an unreadable path
                // makes the Attachment constructor throw, which becomes a false result.
                if ((pathFile != "") && (pathFile != null))
                {
                    System.Net.Mail.Attachment arquivo = new System.Net.Mail.Attachment(pathFile);
                    mail.Attachments.Add(arquivo);
                }

                smtp.Send(mail);
                
                
                return true;
            }
            catch (Exception erro)
            {
                // The message box shows the exception message followed by its inner exception, if
                // any.
                MessageBox.Show(erro.Message + "\r\n" + erro.InnerException);
                return false;
            }
            finally
            {
                chaveEmail.Close();
            }

        }
    }
}

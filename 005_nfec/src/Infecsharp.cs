/*
 * Declares the dual COM interface through which other programs reach the NF-e operations; dual
 * binding lets clients call either through the vtable or late-bound through IDispatch. The fixed
 * Guid identifies the interface to COM, and early-bound clients depend on member order, so
 * changing the Guid, or reordering or inserting members, breaks compiled callers. Program reaches
 * the same operations by reflection on nfecsharp, converting command-line text to each parameter
 * type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace nfec
{
    /// <summary>
    /// Interface COM de nfecsharp: os membros públicos que outros programas chamam.
    /// </summary>
    [ComVisible(true)]
    [Guid("da0d9ebb-756a-4362-8d92-edf5c3cecdd9")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Infecsharp
    {
        String ChaveRegistro { get; set; }

        /// <summary>
        /// detProd is two-dimensional, one row per item; Program's sample builds one row of 82
        /// columns.
        /// </summary>
        String GeraNFe(String[] ide, String[] emit, String[] dest, String[,] detProd,
                       String[] total, String[] transp, String[] cobr, String[] infAdic, Boolean assinar);
        String DataValidadeCertificado();
        String AssinarArquivoXML(String pathArquivo, String tagURI);
        List<nfeErro> ValidarArquivoXMLNew(String pathArquivo, String schema, bool ret);
        Boolean ValidarArquivoXML(String pathArquivo, String schema);
        String GerarLote(String pathNFe, int idLote);
        String NfeStatusServico();
        String NfeInutilizacao(String ano, String nNFIni, String nNFFin, String xJust);
        String NfeRetRecepcao(String nRec);
        String NfeRecepcao(String pathLoteXML);
        String NfeConsulta(String chNFe);
        String NfeCancelamento(String chNFe, String nProt, String xJust);
        String NfeCancelamentoEvento(String chNFe, int idLote, int idSeqEvento, String strFuso, String nProt, String xJust);
        String NfeRecepcaoEvento(String pathLoteXML, String codigoEvento);
        String NfeCartaDeCorrecao(String chNFe, int idLote, String xCorrecao, int sequencialCCe, String strFuso);
        String GerarLoteEvento(String chNFe, int idLote, int sequencialEvento, String codigoEvento);
        String ChaveAcessoNFe(String cUF, String dtEmissao, String cnpjEmissor,
                              int modelo, int serie, int noNFe, int tpEmis, int codNum);
        /// <summary>
        /// Returns nothing; Program prints "(concluído)" for void operations.
        /// </summary>
        void NFeDanfe(String pathXML, String pathPDF, int tipoImp, bool formSeguranca);
        String DistribuicaoCancNFe(String chNFe, String nProt);
        String DistribuicaoCCeNFe(String chNFe, String nProt, int idLote);
        String DistribuicaoNFe(String chNFe, String nRec);
        Boolean EnviaEmail(String emailDest, String assunto, String msg, String pathFile);
    }
}

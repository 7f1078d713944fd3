/*
 * Builds the printable page for an NF-e correction event (CCe). The constructor reads issuer,
 * recipient and invoice data from the processed NF-e XML. It then looks beside that file for the
 * matching event XML and reads both the event and its registration reply into fields. MontaHtml
 * later fills the template's placeholders from those fields. When no event file is found, the
 * constructor only sets cceInexistente and MontaHtml cancels printing, so the constructor alone
 * decides whether anything is produced.
 */
using System;
using System.IO;
using System.Net;

namespace nfeprint
{
    public class CCe : DocumentoEletronico
    {
        /// <summary>
        /// Readers for the event file (the whole file, the sent infEvento, its detEvento and the
        /// reply's infEvento) and for the NF-e file. The event readers stay null when no event file
        /// exists.
        /// </summary>
        private LeitorXml xmlCCe, infEvento, detEvento, retEvento, xmlNFe;
        private LeitorXml ide, emit, dest;
        /// <summary>
        /// Empresa is a struct, so these fields need no construction and their members can be
        /// assigned directly. Their strings are null until the constructor sets them.
        /// </summary>
        private Empresa emitente, destinatario;

        private String notafiscal, emissao, serie,chaveAcesso;
        // eventoCCe
        private String cOrgao, tpAmb, chNFe, dhEvento, nSeqEvento, verEvento, descEvento, xCorrecao, tpEvento, nProt, dhRegEvento, xSituacaoEvento;
        /// <summary>
        /// Set by the constructor. True means no event file was found, and MontaHtml must then
        /// leave the page unfilled.
        /// </summary>
        private bool cceInexistente;

        public CCe(string NomeArquivo, string ChaveRegistro) : base(ChaveRegistro)
        {
            
            // Issuer, recipient and invoice data are read from the authorized NF-e, whose ide,
            // emit and dest sit under nfeProc.
            xmlNFe = new LeitorXml(NomeArquivo);

            ide = new LeitorXml(xmlNFe.BuscaTag("/#nfeProc/#NFe/#infNFe/#ide"));
            emit = new LeitorXml(xmlNFe.BuscaTag("/#nfeProc/#NFe/#infNFe/#emit"));
            dest = new LeitorXml(xmlNFe.BuscaTag("/#nfeProc/#NFe/#infNFe/#dest"));


            emitente.cnpj = emit.BuscaTexto("#CNPJ");
            // Only a non-empty CNPJ goes through the CNPJ mask. An absent one stays as read, so
            // its placeholder is filled with that raw value.
            if (emitente.cnpj.Length > 0)
            {
                emitente.cnpj = Format(emitente.cnpj, CNPJ);
            }

            emitente.cpf = emit.BuscaTexto("#CPF");
            if (emitente.cpf.Length > 0)
            {
                emitente.cpf = Format(emitente.cpf, CPF);
            }

            emitente.razaosocial = emit.BuscaTexto("#xNome");
            emitente.endereco = MontaEndereco(emit.BuscaTexto("#enderEmit/#xLgr"),
                                        emit.BuscaTexto("#enderEmit/#nro"),
                                        emit.BuscaTexto("#enderEmit/#xCpl"));
            emitente.bairro = emit.BuscaTexto("#enderEmit/#xBairro");
            emitente.cidade = emit.BuscaTexto("#enderEmit/#xMun");
            emitente.uf = emit.BuscaTexto("#enderEmit/#UF");
            emitente.cep = emit.BuscaTexto("#enderEmit/#CEP");
            emitente.telefone = emit.BuscaTexto("#enderEmit/#fone");

            destinatario.cnpj = dest.BuscaTexto("#CNPJ");
            if (destinatario.cnpj.Length > 0)
            {
                destinatario.cnpj = Format(destinatario.cnpj, CNPJ);
            }

            destinatario.cpf = dest.BuscaTexto("#CPF");
            if (destinatario.cpf.Length > 0)
            {
                destinatario.cpf = Format(destinatario.cpf, CPF);
            }

            destinatario.razaosocial = dest.BuscaTexto("#xNome");
            destinatario.endereco = MontaEndereco(dest.BuscaTexto("#enderDest/#xLgr"),
                                        dest.BuscaTexto("#enderDest/#nro"),
                                        dest.BuscaTexto("#enderDest/#xCpl"));
            destinatario.cidade = dest.BuscaTexto("#enderDest/#xMun");
            destinatario.bairro = dest.BuscaTexto("#enderDest/#xBairro");
            destinatario.uf = dest.BuscaTexto("#enderDest/#UF");
            destinatario.cep = dest.BuscaTexto("#enderDest/#CEP");
            destinatario.telefone = dest.BuscaTexto("#enderDest/#fone");

            // The invoice number is read as a number, turned back into text and formatted with a
            // seven-zero pattern.
            notafiscal = Format(ide.BuscaNumero("#nNF").ToString(), "0000000");
            emissao = Format(ReadDateUTC(ide.BuscaData("#dhEmi")), DATA_HORA);
            // dhEmi carries both date and time. When formatting it yields nothing, the date-only
            // dEmi is used with the DATA pattern instead.
            if (emissao == null || emissao.Length == 0)
            {
                emissao = Format(ide.BuscaData("#dEmi"), DATA);
            }
            serie = ide.BuscaTexto("#serie");

            // The event file name is derived from the NF-e file name. For example,
            // dir/abc-procNFe.xml gives 110110-abc-procNFe, then 110110-abc after the replace,
            // then dir/110110-abc-procEventoNfe.xml.
            String nomeCCe = "110110-" + Path.GetFileNameWithoutExtension(NomeArquivo);
            nomeCCe = nomeCCe.Replace("-procNFe","");

            nomeCCe = Path.Combine(Path.GetDirectoryName(NomeArquivo), nomeCCe + "-procEventoNfe.xml");
            if (System.IO.File.Exists(nomeCCe))
            {
                cceInexistente = false;
                // The event file is opened only when it exists, so every event field stays null
                // otherwise.
                xmlCCe = new LeitorXml(nomeCCe);
                infEvento = new LeitorXml(xmlCCe.BuscaTag("/#procEventoNFe/#evento/#infEvento"));
                detEvento = new LeitorXml(infEvento.BuscaTag("#detEvento"));
                retEvento = new LeitorXml(xmlCCe.BuscaTag("/#procEventoNFe/#retEvento/#infEvento"));
                cOrgao = infEvento.BuscaTexto("#cOrgao");
                tpAmb = infEvento.BuscaTexto("#tpAmb");
                chNFe = infEvento.BuscaTexto("#chNFe");
                dhEvento = Format(ReadDateUTC(infEvento.BuscaData("#dhEvento")), DATA_HORA);
                tpEvento = infEvento.BuscaTexto("#tpEvento");
                nSeqEvento = infEvento.BuscaTexto("#nSeqEvento");
                verEvento = infEvento.BuscaTexto("#verEvento");
                descEvento = detEvento.BuscaTexto("#descEvento");
                xCorrecao = detEvento.BuscaTexto("#xCorrecao");

                // The access key that is printed and turned into a barcode comes from the event's
                // chNFe, not from the NF-e file.
                chaveAcesso = infEvento.BuscaTexto("#chNFe");
                nProt = retEvento.BuscaTexto("#nProt");
                // The protocol, registration time and xMotivo text are taken from the reply
                // (retEvento) part, not from the event that was sent.
                dhRegEvento = Format(ReadDateUTC(retEvento.BuscaData("#dhRegEvento")), DATA_HORA);
                xSituacaoEvento = retEvento.BuscaTexto("#xMotivo");

            }else{
                cceInexistente = true;
            }
        }

        private struct Empresa
        {
            public String cnpj;
            public String cpf;
            public String razaosocial;
            public String endereco;
            public String bairro;
            public String cidade;
            public String uf;
            public String telefone;
            public String cep;
        }

        protected override String MontaHtml(String pagina)
        {

            if (cceInexistente)
            {
                // Without an event file there is nothing to show, so the page is returned
                // untouched after CancelaImpressao.
                CancelaImpressao();
                return pagina;
            }

            // The logo and the barcode are inserted as markup without encoding. Every other value
            // is text, so HtmlEncode stops characters such as & or < in names from breaking the
            // page.
            pagina = pagina.Replace("{LOGOTIPO}", BuscaLogotipo());
            pagina = pagina.Replace("{CNPJ EMITENTE}", WebUtility.HtmlEncode(emitente.cnpj));
            pagina = pagina.Replace("{CPF EMITENTE}", WebUtility.HtmlEncode(emitente.cpf));
            pagina = pagina.Replace("{RAZAO SOCIAL EMITENTE}", WebUtility.HtmlEncode(emitente.razaosocial));
            pagina = pagina.Replace("{ENDERECO EMITENTE}", WebUtility.HtmlEncode(emitente.endereco));
            pagina = pagina.Replace("{BAIRRO EMITENTE}", WebUtility.HtmlEncode(emitente.bairro));
            pagina = pagina.Replace("{CIDADE EMITENTE}", WebUtility.HtmlEncode(emitente.cidade));
            pagina = pagina.Replace("{UF EMITENTE}", WebUtility.HtmlEncode(emitente.uf));
            pagina = pagina.Replace("{CEP EMITENTE}", WebUtility.HtmlEncode(emitente.cep));
            pagina = pagina.Replace("{FONE EMITENTE}", WebUtility.HtmlEncode(emitente.telefone));

            // Dados da NF-e.
            pagina = pagina.Replace("{NOTA FISCAL}", WebUtility.HtmlEncode(notafiscal));
            pagina = pagina.Replace("{EMISSAO NFE}", WebUtility.HtmlEncode(emissao));
            pagina = pagina.Replace("{SERIE}", WebUtility.HtmlEncode(serie));
            pagina = pagina.Replace("{CODIGO BARRA}", GeraCodigoBarras(chaveAcesso));
            pagina = pagina.Replace("{CHAVE ACESSO}", WebUtility.HtmlEncode(chaveAcesso));

            // Dados da CCe.
            pagina = pagina.Replace("{PROTOCOLO AUTORIZACAO CCE}", WebUtility.HtmlEncode(nProt));
            pagina = pagina.Replace("{DATA AUTORIZACAO CCE}", WebUtility.HtmlEncode(dhRegEvento));
            pagina = pagina.Replace("{RAZAO SOCIAL DESTINATARIO}", WebUtility.HtmlEncode(destinatario.razaosocial));
            pagina = pagina.Replace("{CNPJ DESTINATARIO}", WebUtility.HtmlEncode(destinatario.cnpj));
            pagina = pagina.Replace("{CPF DESTINATARIO}", WebUtility.HtmlEncode(destinatario.cpf));
            pagina = pagina.Replace("{TIPO EVENTO}",WebUtility.HtmlEncode(tpEvento));
            pagina = pagina.Replace("{SEQUENCIAL EVENTO}",WebUtility.HtmlEncode(nSeqEvento));
            pagina = pagina.Replace("{VERSAO EVENTO}",WebUtility.HtmlEncode(verEvento));
            pagina = pagina.Replace("{ORGAO EVENTO}",WebUtility.HtmlEncode(cOrgao));
            pagina = pagina.Replace("{SITUACAO EVENTO}",WebUtility.HtmlEncode(xSituacaoEvento));
            pagina = pagina.Replace("{TEXTO CORRECAO}", WebUtility.HtmlEncode(xCorrecao));
            pagina = pagina.Replace("{DATA IMPRESSAO}", Format(DateTime.Now.ToString(), "dd/mm/yyyy hh:mm:ss"));
            return pagina;
        }

        public override string getDocumentName()
        {
            return "CCe";
        }
    }
}

/*
 * Produces the DANFE page for an NF-e XML. The constructor decides whether the file is a plain
 * NF-e or an authorized nfeProc, opens readers on the sections it needs, and computes the access
 * key, barcode and logo up front. MontaHtml then fills the template's placeholders, walking the
 * det items and dup installments with reader cursors. It carries a long item description over
 * several rows through descricaoAux. Because those cursors and descricaoAux are fields, a later
 * MontaHtml call continues where the previous one stopped, and PuxaNovaPagina is requested while
 * items remain.
 */
using System;
using System.Net;

namespace nfeprint
{
    public class Danfe : DocumentoEletronico
    {
        public enum Situacao
        {
            Gerada, Assinada, Autorizada
        }

        LeitorXml xml;
        /// <summary>
        /// Readers on the NF-e sections. det and dup hold repeated elements and are walked as
        /// cursors, while the others are read by path.
        /// </summary>
        LeitorXml ide, emit, dest, det, total, transp, cobr, dup, infProt;
        String logotipo, codigoBarras, chaveAcesso;
        /// <summary>
        /// Set once in the constructor. It chooses the path prefix for every section and where the
        /// access key is read from.
        /// </summary>
        private Situacao situacao;
        /// <summary>
        /// The part of the current item's description still to be printed. When it is empty, the
        /// next row loads a new item's text.
        /// </summary>
        private String descricaoAux;

        public Danfe(String NomeArquivo, String ChaveRegistro) : base(ChaveRegistro)
        {

            xml = new LeitorXml(NomeArquivo);
            // The situation must be known first, because tagBase and BuscaChaveAcesso both depend
            // on it.
            situacao = getSituacao(xml);
            String tagBase = String.Empty;

            // An authorized file wraps NFe in nfeProc next to protNFe. In a generated file NFe is
            // the root, so tagBase stays empty and the paths start at /#NFe.
            if (situacao == Situacao.Autorizada)
            {
                tagBase = "/#nfeProc";
            }

            // det receives every item element at once and is advanced row by row in MontaHtml. dup
            // likewise receives every installment found inside cobr.
            det = new LeitorXml(xml.BuscaTodasTags(tagBase + "/#NFe/#infNFe/#det"));
            ide = new LeitorXml(xml.BuscaTag( tagBase + "/#NFe/#infNFe/#ide"));
            emit = new LeitorXml(xml.BuscaTag(tagBase + "/#NFe/#infNFe/#emit"));
            dest = new LeitorXml(xml.BuscaTag(tagBase + "/#NFe/#infNFe/#dest"));
            total = new LeitorXml(xml.BuscaTag(tagBase + "/#NFe/#infNFe/#total"));
            transp = new LeitorXml(xml.BuscaTag(tagBase + "/#NFe/#infNFe/#transp"));
            cobr = new LeitorXml(xml.BuscaTag(tagBase + "/#NFe/#infNFe/#cobr"));
            dup = new LeitorXml(cobr.BuscaTodasTags("#dup"));

            infProt = new LeitorXml(xml.BuscaTag(tagBase + "/#protNFe/#infProt"));

            descricaoAux = String.Empty;

            // The key must be read after infProt is set, because authorized files take it from
            // there, and before the barcode is generated from it.
            chaveAcesso = BuscaChaveAcesso();
            codigoBarras = GeraCodigoBarras(chaveAcesso);
            logotipo = BuscaLogotipo();
        }

        protected override String MontaHtml(String html)
        {

            // Numero, serie, descricao do endereco.
            html = html.Replace("{NOTA FISCAL}", WebUtility.HtmlEncode(Format(ide.BuscaTexto("#nNF"), "0000000")));
            html = html.Replace("{SERIE}", WebUtility.HtmlEncode(ide.BuscaTexto("#serie")));
            html = html.Replace("{LOGOTIPO}", logotipo);
            html = html.Replace("{NATUREZA DA OPERACAO}", WebUtility.HtmlEncode(ide.BuscaTexto("#natOp")));

            // Numero e data de protocolo de autorizacao.
            html = html.Replace("{NUMERO PROTOCOLO}", WebUtility.HtmlEncode(infProt.BuscaTexto("#nProt")));
            html = html.Replace("{DATA AUTORIZACAO}", WebUtility.HtmlEncode(Format( infProt.BuscaData("#dhRecbto"), DATA_HORA)));

            // Datas de emissao e saida/entrada.
            html = html.Replace("{DATA EMISSAO}", WebUtility.HtmlEncode(Format(ide.BuscaTexto("#dEmi") + ReadDateUTC(ide.BuscaTexto("#dhEmi")), DATA)));
            html = html.Replace("{DATA SAIDA}", WebUtility.HtmlEncode(Format(ide.BuscaTexto("#dSaiEnt") + ReadDateUTC(ide.BuscaTexto("#dhSaiEnt")), DATA)));
            html = html.Replace("{HORA SAIDA}", WebUtility.HtmlEncode(Format(ide.BuscaTexto("#hSaiEnt") + ReadDateUTC(ide.BuscaTexto("#dhSaiEnt")), HORA)));

            html = html.Replace("{CODIGO DE BARRAS}", codigoBarras);
            // The operation type is derived from the CFOP at det's current position, with "0"
            // prefixed so that an empty value parses as 0. For example, CFOP 5102 gives 5102 >
            // 5000, which yields "1"; CFOP 1102 or a missing CFOP yields "0".
            html = html.Replace("{TIPO OPERACAO}", Convert.ToInt32("0" + det.BuscaTexto("#prod/#CFOP")) > 5000 ? "1" : "0");
            html = html.Replace("{CHAVE DE ACESSO}", WebUtility.HtmlEncode(chaveAcesso));

            // Endereco emitente.
            html = html.Replace("{RAZAO SOCIAL EMITENTE}", WebUtility.HtmlEncode(emit.BuscaTexto("#xNome")));
            html = html.Replace("{ENDERECO EMITENTE}", WebUtility.HtmlEncode(MontaEndereco(emit.BuscaTexto("#enderEmit/#xLgr"),
                                                                    emit.BuscaTexto("#enderEmit/#nro"),
                                                                    emit.BuscaTexto("#enderEmit/#xCpl"))));
            html = html.Replace("{BAIRRO EMITENTE}", WebUtility.HtmlEncode(emit.BuscaTexto("#enderEmit/#xBairro")));
            html = html.Replace("{CIDADE EMITENTE}", WebUtility.HtmlEncode(emit.BuscaTexto("#enderEmit/#xMun")));
            html = html.Replace("{UF EMITENTE}", WebUtility.HtmlEncode(emit.BuscaTexto("#enderEmit/#UF")));
            html = html.Replace("{CEP EMITENTE}", WebUtility.HtmlEncode(Format(emit.BuscaTexto("#enderEmit/#CEP"), CEP)));
            html = html.Replace("{TELEFONE EMITENTE}", WebUtility.HtmlEncode(emit.BuscaTexto("#enderEmit/#fone")));
            html = html.Replace("{IE EMITENTE}", WebUtility.HtmlEncode(emit.BuscaTexto("#IE")));
            html = html.Replace("{IE ST EMITENTE}", WebUtility.HtmlEncode(emit.BuscaTexto("#IEST")));

            // Endereco emitente.
            String cnpjemitente = emit.BuscaTexto("#CNPJ");
            String cpfemitente = emit.BuscaTexto("#CPF");
            // A CNPJ takes precedence. An issuer with only a CPF fills the same {CNPJ EMITENTE}
            // placeholder using the CPF mask. The recipient below follows the same rule.
            if (cnpjemitente != "")
            {
                html = html.Replace("{CNPJ EMITENTE}", WebUtility.HtmlEncode(Format(cnpjemitente, CNPJ)));
            }
            else if (cpfemitente != "")
            {
                html = html.Replace("{CNPJ EMITENTE}", WebUtility.HtmlEncode(Format(cpfemitente, CPF)));
            }

            // Endereco destinatario
            html = html.Replace("{RAZAO SOCIAL DESTINATARIO}", WebUtility.HtmlEncode(dest.BuscaTexto("#xNome")));

            String cnpjdestinatario = dest.BuscaTexto("#CNPJ");
            String cpfdestinatario = dest.BuscaTexto("#CPF");
            if (cnpjdestinatario != "")
            {
                html = html.Replace("{CNPJ DESTINATARIO}", WebUtility.HtmlEncode(Format(cnpjdestinatario, CNPJ)));
            }
            else if (cpfdestinatario != "")
            {
                html = html.Replace("{CNPJ DESTINATARIO}", WebUtility.HtmlEncode(Format(cpfdestinatario, CPF)));
            }

            html = html.Replace("{IE DESTINATARIO}", WebUtility.HtmlEncode(dest.BuscaTexto("#IE")));
            html = html.Replace("{ENDERECO DESTINATARIO}", WebUtility.HtmlEncode(MontaEndereco(dest.BuscaTexto("#enderDest/#xLgr"),
                                                                        dest.BuscaTexto("#enderDest/#nro"),
                                                                        dest.BuscaTexto("#enderDest/#xCpl"))));
            html = html.Replace("{BAIRRO DESTINATARIO}", WebUtility.HtmlEncode(dest.BuscaTexto("#enderDest/#xBairro")));
            html = html.Replace("{CEP DESTINATARIO}", WebUtility.HtmlEncode(Format(dest.BuscaTexto("#enderDest/#CEP"), CEP)));
            html = html.Replace("{CIDADE DESTINATARIO}", WebUtility.HtmlEncode(dest.BuscaTexto("#enderDest/#xMun")));
            html = html.Replace("{TELEFONE DESTINATARIO}", WebUtility.HtmlEncode(dest.BuscaTexto("#enderDest/#fone")));
            html = html.Replace("{UF DESTINATARIO}", WebUtility.HtmlEncode(dest.BuscaTexto("#enderDest/#UF")));

            // Itens da NF-e.
            for (int i = 1; html.IndexOf("{CODIGO ITEM " + i + "}") > 0; i++)
            {

                // Rows are numbered from 1, and the loop runs while the template still contains
                // {CODIGO ITEM i}, so the template decides how many item rows a page has. The item
                // columns are filled only when an item remains and the cursor is not locked. A
                // locked cursor means this row continues the previous item's description, so its
                // other columns stay blank.
                if (!det.FimDoArquivo() && !det.IsLocked())
                {
                    html = html.Replace("{CODIGO ITEM " + i + "}", WebUtility.HtmlEncode(det.BuscaTexto("#prod/#cProd")));
                    html = html.Replace("{NCM ITEM " + i + "}", WebUtility.HtmlEncode(det.BuscaTexto("#prod/#NCM")));

                    // CSOSN is preferred. CST is read only when CSOSN is empty.
                    String cst = det.BuscaTexto("#imposto/#ICMS//#CSOSN");
                    if( cst == String.Empty ){
                        cst = det.BuscaTexto("#imposto/#ICMS//#CST");
                    }

                    // The origin digit is placed in front of the code, with a leading 0, before
                    // the "000" pattern is applied. For example, orig 0 and CST 60 give "0060".
                    cst = "0" + det.BuscaTexto("#imposto/#ICMS//#orig") + cst;

                    html = html.Replace("{CST ITEM " + i + "}", WebUtility.HtmlEncode(Format(cst, "000")));
                    html = html.Replace("{CFOP ITEM " + i + "}", WebUtility.HtmlEncode(det.BuscaTexto("#prod/#CFOP")));

                    html = html.Replace("{UNIDADE ITEM " + i + "}", WebUtility.HtmlEncode(det.BuscaTexto("#prod/#uCom")));
                    html = html.Replace("{QUANTIDADE ITEM " + i + "}", Format(det.BuscaNumero("#prod/#qCom"), VALOR_V4));
                    html = html.Replace("{VALOR UNITARIO ITEM " + i + "}", Format(det.BuscaNumero("#prod/#vUnCom"), VALOR_V4));
                    html = html.Replace("{VALOR TOTAL ITEM " + i + "}", Format(det.BuscaNumero("#prod/#vProd"), VALOR));

                    html = html.Replace("{BASE DE CALCULO ICMS ITEM " + i + "}", Format(det.BuscaNumero("#imposto/#ICMS//#vBC"), VALOR, false));
                    html = html.Replace("{VALOR ICMS ITEM " + i + "}", Format(det.BuscaNumero("#imposto/#ICMS//#vICMS"), VALOR, false));
                    html = html.Replace("{VALOR IPI ITEM " + i + "}", Format(det.BuscaNumero("#imposto/#IPI//#vIPI"), VALOR, false));
                    html = html.Replace("{ALIQUOTA ICMS ITEM " + i + "}", Format(det.BuscaNumero("#imposto/#ICMS//#pICMS"), VALOR, false));
                    html = html.Replace("{ALIQUOTA IPI ITEM " + i + "}", Format(det.BuscaNumero("#imposto/#IPI//#pIPI"), VALOR, false));

                }
                else
                {
                    // Rows past the last item, and continuation rows, have every item column
                    // cleared so that no placeholder text remains.
                    html = html.Replace("{CODIGO ITEM " + i + "}", String.Empty);
                    html = html.Replace("{NCM ITEM " + i + "}", String.Empty);
                    html = html.Replace("{CST ITEM " + i + "}", String.Empty);
                    html = html.Replace("{CFOP ITEM " + i + "}", String.Empty);

                    html = html.Replace("{UNIDADE ITEM " + i + "}", String.Empty);
                    html = html.Replace("{QUANTIDADE ITEM " + i + "}", String.Empty);
                    html = html.Replace("{VALOR UNITARIO ITEM " + i + "}", String.Empty);
                    html = html.Replace("{VALOR TOTAL ITEM " + i + "}", String.Empty);

                    html = html.Replace("{BASE DE CALCULO ICMS ITEM " + i + "}", String.Empty);
                    html = html.Replace("{VALOR ICMS ITEM " + i + "}", String.Empty);
                    html = html.Replace("{VALOR IPI ITEM " + i + "}", String.Empty);
                    html = html.Replace("{ALIQUOTA ICMS ITEM " + i + "}", String.Empty);
                    html = html.Replace("{ALIQUOTA IPI ITEM " + i + "}", String.Empty);

                }

                /**
                 * A string descricao separa a descrição do produto e as informações
                 * adicionais do produto em blocos de 42 caracteres.
                 * Essa descrição é usada para permitir que um único item ultrapasse uma página inteira.
                 **/
                if (!det.FimDoArquivo())
                {
                    // Descriptions are printed in slices of up to 42 characters per row. For
                    // example, a 100-character xProd plus infAdProd fills three rows with 42, 42
                    // and 16 characters. The first row carries the item's values and the next two
                    // only the text. A new item's text is loaded only once the previous one is
                    // used up.
                    if (descricaoAux.Length == 0)
                    {
                        descricaoAux = det.BuscaTexto("#prod/#xProd") + det.BuscaTexto("#infAdProd");
                    }

                    int tamanho = 42;
                    if (descricaoAux.Length < tamanho) tamanho = descricaoAux.Length;
                    html = html.Replace("{DESCRICAO ITEM " + i + "}", WebUtility.HtmlEncode(descricaoAux.Substring(0, tamanho)));
                    descricaoAux = descricaoAux.Substring(tamanho);

                    // Lock while text remains, so the next row takes the rest of this description.
                    // Unlock once it is used up, so the next row starts a new item.
                    if (descricaoAux.Length == 0)
                    {
                        det.Unlock();
                    }
                    else
                    {
                        det.Lock();
                    }
                    det.AvancaNode();
                }
                else
                {
                    // Once no item is left, the description cell is cleared as well.
                    html = html.Replace("{DESCRICAO ITEM " + i + "}", String.Empty);
                }
            }

            // Puxe nova pagina para que os dados dos itens e os dados de calculo do imposto nao fiquem
            // na mesma página.
            if (!det.FimDoArquivo())
            {
                // Items still left after every row is filled need another page, so the tax totals
                // below are not printed on the same page as those items.
                PuxaNovaPagina();
            }


            // Dados de calculo de imposto.
            html = html.Replace("{BASE DE CALCULO ICMS}", Format(total.BuscaNumero("#ICMSTot/#vBC"), VALOR));
            html = html.Replace("{VALOR ICMS}", Format(total.BuscaNumero("#ICMSTot/#vICMS"), VALOR));
            html = html.Replace("{BASE DE CALCULO ICMS ST}", Format(total.BuscaNumero("#ICMSTot/#vBCST"), VALOR));
            html = html.Replace("{VALOR ICMS ST}", Format(total.BuscaNumero("#ICMSTot/#vST"), VALOR));
            html = html.Replace("{VALOR PRODUTOS}", Format(total.BuscaNumero("#ICMSTot/#vProd"), VALOR));
            html = html.Replace("{VALOR FRETE}", Format(total.BuscaNumero("#ICMSTot/#vFrete"), VALOR));
            html = html.Replace("{VALOR SEGURO}", Format(total.BuscaNumero("#ICMSTot/#vSeg"), VALOR));

            html = html.Replace("{VALOR DESCONTO}", Format(total.BuscaNumero("#ICMSTot/#vDesc"), VALOR));
            html = html.Replace("{VALOR DESPESAS ACESSORIAS}", Format(total.BuscaNumero("#ICMSTot/#vOutro"), VALOR));
            html = html.Replace("{VALOR IPI}", Format(total.BuscaNumero("#ICMSTot/#vIPI"), VALOR));
            html = html.Replace("{VALOR NOTA}", Format(total.BuscaNumero("#ICMSTot/#vNF"), VALOR));
            // The ISSQN municipality is read through the whole document's det path, not from the
            // total reader used for the other ISSQN values.
            html = html.Replace("{MUNICIPIO ISSQN}", WebUtility.HtmlEncode(xml.BuscaTexto("//#infNFe/#det/#imposto/#ISSQN/#cMunFG"))); 
            html = html.Replace("{VALOR SERVIÇOS ISSQN}", Format(total.BuscaNumero("#ISSQNtot/#vServ"), VALOR));
            html = html.Replace("{BASE DE CALCULO ISSQN}", Format(total.BuscaNumero("#ISSQNtot/#vBC"), VALOR));
            html = html.Replace("{VALOR ISSQN}", Format(total.BuscaNumero("#ISSQNtot/#vISS"), VALOR));

            // Dados de transporte
            html = html.Replace("{RAZAO SOCIAL TRANSPORTADORA}", WebUtility.HtmlEncode(transp.BuscaTexto("#transporta/#xNome")));
            // modFrete is read as a number and given a label. For example, 0 becomes "0 -
            // Emitente" and 9 becomes "9 - Sem frete"; any other value is printed as the bare
            // number.
            String tipofrete = transp.BuscaNumero("#modFrete").ToString();
            if (tipofrete == "0")
            {
                tipofrete += " - Emitente";
            } else if (tipofrete == "1"){
                tipofrete += " - Destinatário";
            } else if (tipofrete == "2"){
                tipofrete += " - Terceiros";
            }else if (tipofrete == "9"){
                tipofrete += " - Sem frete";
            }
            html = html.Replace("{TIPO FRETE}", tipofrete );
            // No ANTT code is read, so this placeholder is always cleared.
            html = html.Replace("{CODIGO ANTT}", String.Empty);
            html = html.Replace("{PLACA VEICULO}", WebUtility.HtmlEncode(transp.BuscaTexto("#veicTransp/#placa")));
            html = html.Replace("{UF VEICULO}", WebUtility.HtmlEncode(transp.BuscaTexto("#veicTransp/#UF")));

            // dados da transportadora.
            String cnpjtransportadora = transp.BuscaTexto("#transporta/#CNPJ");
            String cpftransportadora = transp.BuscaTexto("#transporta/#CPF");
            // As with issuer and recipient, a CNPJ wins over a CPF. Here, when neither is present,
            // the placeholder is also cleared.
            if (cnpjtransportadora != "")
            {
                html = html.Replace("{CNPJ TRANSPORTADORA}", WebUtility.HtmlEncode(Format(cnpjtransportadora, CNPJ)));
            }
            else if (cpftransportadora != "")
            {
                html = html.Replace("{CNPJ TRANSPORTADORA}", WebUtility.HtmlEncode(Format(cpftransportadora, CPF)));
            }
            else
            {
                html = html.Replace("{CNPJ TRANSPORTADORA}", String.Empty);
            }
            html = html.Replace("{ENDERECO TRANSPORTADORA}", WebUtility.HtmlEncode(transp.BuscaTexto("#transporta/#xEnder")));
            html = html.Replace("{CIDADE TRANSPORTADORA}", WebUtility.HtmlEncode(transp.BuscaTexto("#transporta/#xMun")));
            html = html.Replace("{UF TRANSPORTADORA}", WebUtility.HtmlEncode(transp.BuscaTexto("#transporta/#UF")));
            html = html.Replace("{IE TRANSPORTADORA}", WebUtility.HtmlEncode(transp.BuscaTexto("#transporta/#IE")));

            html = html.Replace("{QUANTIDADE VOLUMES}", WebUtility.HtmlEncode(transp.BuscaTexto("#vol/#qVol")));
            html = html.Replace("{ESPECIE VOLUMES}", WebUtility.HtmlEncode(transp.BuscaTexto("#vol/#esp")));
            html = html.Replace("{MARCA VOLUMES}", WebUtility.HtmlEncode(transp.BuscaTexto("#vol/#marca")));
            html = html.Replace("{NUMERO VOLUMES}", WebUtility.HtmlEncode(transp.BuscaTexto("#vol/#nVol")));
            html = html.Replace("{PESO BRUTO}", Format(transp.BuscaNumero("#vol/#pesoB"), VALOR_V3));
            html = html.Replace("{PESO LIQUIDO}", Format(transp.BuscaNumero("#vol/#pesoL"), VALOR_V3));

            // Duplicatas
            for (int i = 1; html.IndexOf("{NUMERO DUPLICATA " + i + "}") > 0; i++)
            {
                // Installments fill rows while the template contains {NUMERO DUPLICATA i}, and
                // each filled row advances dup by one. Rows beyond the last installment are
                // cleared.
                if (!dup.FimDoArquivo())
                {
                    html = html.Replace("{NUMERO DUPLICATA " + i + "}", WebUtility.HtmlEncode(dup.BuscaTexto("#nDup")));
                    html = html.Replace("{VENCIMENTO DUPLICATA " + i + "}", WebUtility.HtmlEncode(Format(dup.BuscaTexto("#dVenc"), DATA)));
                    html = html.Replace("{VALOR DUPLICATA " + i + "}", Format(dup.BuscaNumero("#vDup"), VALOR));
                    dup.AvancaNode();
                }
                else
                {
                    html = html.Replace("{NUMERO DUPLICATA " + i + "}", String.Empty);
                    html = html.Replace("{VENCIMENTO DUPLICATA " + i + "}", String.Empty);
                    html = html.Replace("{VALOR DUPLICATA " + i + "}", String.Empty);
                }
            }

            // Informacoes Adicionais
            String infAdicionais = xml.BuscaTexto("//#infNFe/#infAdic/#infAdFisco");
            // The tax authority's notes come first, and a line break is added only when they
            // exist, so a note holding only infCpl starts without an empty line.
            if (infAdicionais.Length > 0)
            {
                infAdicionais += Environment.NewLine;
            }
            infAdicionais += xml.BuscaTexto("//#infNFe/#infAdic/#infCpl");
            // The text is encoded first and the line breaks are turned into <br /> afterwards, so
            // the inserted tags are not escaped themselves.
            html = html.Replace("{OBSERVACOES}", WebUtility.HtmlEncode(infAdicionais).Replace(Environment.NewLine, "<br />"));
            return html;
        }

        public override String getDocumentName()
        {
            // Uses the raw nNF without the seven-digit padding applied to {NOTA FISCAL}.
            return "DANFE " + ide.BuscaTexto("#nNF");
        }

        public Situacao getSituacao()
        {
            // Returns the situation decided once in the constructor.
            return situacao;
        }

        private static Situacao getSituacao(LeitorXml nfeXml)
        {
            // A protocol number under nfeProc/protNFe marks the file as authorized. Anything else
            // is treated as Gerada.
            if (nfeXml.ExisteTag("/#nfeProc/#protNFe/#infProt/#nProt"))
            {
                return Situacao.Autorizada;
            }
            return Situacao.Gerada;
        }

        private String BuscaChaveAcesso()
        {
            String chaveAcesso = String.Empty;
            // A generated file has no protocol, so the key comes from the infNFe Id attribute. An
            // authorized file reads chNFe from infProt.
            if (situacao == Situacao.Gerada)
            {
                String idNota = xml.BuscaTexto("/#NFe/#infNFe/@Id");
                // Only an Id longer than 44 characters is used, and its first three characters are
                // dropped. For example, a 47-character Id yields its last 44 characters. A shorter
                // Id leaves the key empty.
                if (idNota.Length > 44)
                {
                    chaveAcesso = idNota.Substring(3);
                }
            }
            else
            {
                chaveAcesso = infProt.BuscaTexto("#chNFe");
            }
            return chaveAcesso;
        }
    }
}

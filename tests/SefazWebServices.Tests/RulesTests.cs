/*
 * Checks the rules beneath the jobs without running whole chains. Configurada feeds an XML
 * configuration string to a status request, so the lookup order and filters of
 * BuscaValorChaveSefaz can be tested, and it shows that missing settings or request values throw
 * before anything is sent. The last two tests reuse JobsTests.Novo and AutorizaNFCe to cover
 * contingency and the rejection of a duplicate key.
 */
using System;
using Sefaz.WebServices;
using Xunit;

namespace SefazWebServices.Tests
{
    // The rules the jobs rest on: where a setting is looked up, what a missing one does, schema
    // validation, contingency and a rejection read back.
    public class RulesTests
    {
        /// <summary>
        /// Uses the same folder as JobsTests, so both classes agree on the process-wide working
        /// directory.
        /// </summary>
        public RulesTests()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>A status request reading the given configuration instead of ./Sefaz.xml.</summary>
        class Configurada : ConsultaStatusServico
        {
            /// <summary>
            /// The state is fixed at RS, so the RS node under estados is the one consulted.
            /// </summary>
            public Configurada(string xml) { XmlSefaz = new Sefaz.Xml.XmlFile(xml); Uf = "RS"; }
        }

        [Fact]
        public void Configuracao_OrdemDeBusca_E_Filtros()
        {
            const string xml = "<sefaz><versao>4.00</versao>" +
                "<ws><NFeStatusServico><url>ws-servico</url></NFeStatusServico></ws>" +
                "<estados><versao uf=\"SC,PR\">3.10</versao>" +
                "<RS><url apelido=\"FILIAL\">rs-filial</url>" +
                "<NFeStatusServico><url ambiente=\"1\">rs-servico-producao</url><url webservice=\"Outro\">outro</url></NFeStatusServico></RS>" +
                "</estados></sefaz>";
            Configurada c = new Configurada(xml) { Ambiente = Ambiente.KHomologacao };
            // RS/service nodes are filtered out (ambiente, webservice), so is RS/url (apelido): ws/service wins.
            Assert.Equal("ws-servico", c.BuscaValorChaveSefaz("url"));
            // Given in lower case against the attribute value FILIAL, so the match ignores case.
            c.Apelido = "filial";
            Assert.Equal("rs-filial", c.BuscaValorChaveSefaz("url"));
            c.Ambiente = Ambiente.KProducao;
            Assert.Equal("rs-servico-producao", c.BuscaValorChaveSefaz("url"));
            // estados/versao is for SC and PR only; RS falls through to the root.
            Assert.Equal("4.00", c.BuscaValorChaveSefaz("versao"));
            // Lower-case pr still matches the uf list "SC,PR".
            c.Uf = "pr";
            Assert.Equal("3.10", c.BuscaValorChaveSefaz("versao"));
            // A key found nowhere gives null, not an exception.
            Assert.Null(c.BuscaValorChaveSefaz("schema"));
        }

        [Fact]
        public void Configuracao_Faltando_Falha_Antes_De_Enviar()
        {
            // Without an ambiente element the request fails on the environment, even though a url
            // is present.
            Exception semAmbiente = Assert.Throws<Exception>(() => new Configurada("<sefaz><url>http://127.0.0.1:8085/ws/x.asmx</url></sefaz>").EnviaConsulta());
            Assert.Equal("Ambiente inválido.", semAmbiente.Message);
            foreach (string falta in new[] { "url", "versao", "cUF" })
            {
                string xml = "<sefaz><ambiente>2</ambiente><url>http://127.0.0.1:8085/ws/x.asmx</url><versao>4.00</versao><cUF>43</cUF></sefaz>";
                // Renames both tags of one setting to an x-prefixed name, so only that setting is
                // missing.
                Configurada c = new Configurada(xml.Replace("<" + falta + ">", "<x" + falta + ">").Replace("</" + falta + ">", "</x" + falta + ">"));
                Exception e = Assert.Throws<Exception>(() => c.EnviaConsulta());
                Assert.Equal("WebService não está configurado", e.Message);
                // Resposta stays null, showing that the request failed before any answer arrived.
                Assert.Null(c.Resposta);
            }
            // A request value never set (null) is refused like an empty one, before anything is built or sent.
            Assert.Equal("Informe o número do recibo.", Assert.Throws<Exception>(() => new ConsultaAutorizacaoCTe().EnviaConsulta()).Message);
            Assert.Equal("Informe a justificativa e o protocolo da nota fiscal a ser cancelada.", Assert.Throws<Exception>(
                () => new CancelamentoNFCe { Cnpj = JobsTests.Emitente, ChaveAcessoNFe = "43261212345678000195650010000000011000000010",
                    Justificativa = "Venda desfeita pelo cliente" }.EnviaCancelamento()).Message);
            Assert.Equal("Informe o protocolo do manifesto, a data, UF e município do encerramento.",
                Assert.Throws<Exception>(() => new EncerramentoMDFe().EnviaEncerramento()).Message);
        }

        [Fact]
        public void Requisicao_ForaDoSchema_Da_ValidationException()
        {
            // A 10-digit key fails schema validation of the request, and the message names the
            // chCTe element.
            Sefaz.Xml.ValidationException e = Assert.Throws<Sefaz.Xml.ValidationException>(
                () => new ConsultaSituacaoCTe { ChaveAcessoCTe = "4326121234" }.EnviaConsulta());
            Assert.Contains("chCTe", e.Message);
        }

        [Fact]
        public void Contingencia_Assina_E_Valida_Mas_Nao_Envia()
        {
            string chave;
            AutorizaCTe autoriza = new AutorizaCTe { NomeArquivoXml = JobsTests.Novo("cte.xml", out chave), Contingencia = true };
            // In contingency EnviaCTe returns null, yet it still builds and signs the lot, which
            // stays in Xml.
            Assert.Null(autoriza.EnviaCTe());
            Assert.Contains("<enviCTe", autoriza.Xml);
            Assert.Contains("<SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\"", autoriza.Xml);
            // The service is then asked about the key and is expected to answer 217, since the lot
            // was never sent.
            Assert.Equal("217", new ConsultaSituacaoCTe { ChaveAcessoCTe = chave }.EnviaConsulta().cStat);
        }

        [Fact]
        public void Rejeicao_Lida_Da_Resposta()
        {
            string chave, arquivo = JobsTests.Novo("nfce.xml", out chave);
            Assert.True(JobsTests.AutorizaNFCe(arquivo).NFeAutorizada);
            // The same file is sent again. The lot is still received and processed, so
            // AutorizaNFCe's checks pass, but the note's own status is a rejection.
            AutorizacaoNFe duplicada = JobsTests.AutorizaNFCe(arquivo);
            Assert.Equal("204", duplicada.cStat);
            Assert.False(duplicada.NFeAutorizada);
            Assert.StartsWith("Rejeição: Duplicidade", duplicada.xMotivo);
        }
    }
}

using Sefaz.Xml;
using System.Xml;
using System.Runtime.InteropServices;

namespace Sefaz.WebServices
{
	/// <summary>
	/// Interface com funcionalidades de resposta da NF-e
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
	[ProgId("Sefaz.AutorizacaoNFe")]
	public class AutorizacaoNFe
	{
		/// <summary>
		/// Código do tipo de Ambiente: 
		/// Ambiente.KProducao (Produção) 
		/// Ambiente.KHomologacao (Homologação)
		/// </summary>
		public Ambiente tpAmb { get; private set; }

		/// <summary>
		/// Versão do aplicativo que processou a NF-e
		/// </summary>
		public string verAplic { get; private set; }

		/// <summary>
		/// Chave de acesso da NF-e
		/// </summary>
		public string chNFe { get; private set; }

		/// <summary>
		/// Data e hora do processamento. Formato UTC (AAAA-MM-DDTHH:MM:SS.123TDZD). Onde: TDZD (Timezone, Zona default de São Paulo): Ex.: -02:00 horário de verão, -03:00 horário de inverno
		/// </summary>
		public string dhRecbto { get; private set; }

		/// <summary>
		/// Número do Protocolo de status da NF-e. 1 posição (1 – Secretaria de Fazenda Estadual 2 - Receita Federal); 2 últimas posições com o ano, 13 sequência no ano
		/// </summary>
		public string nProt { get; private set; }

		/// <summary>
		/// Digest Value da NF-e processada. Utilizado para conferir a integridade da NF-e original.
		/// </summary>
		public string digVal { get; private set; }

		/// <summary>
		/// Código do status da resposta.
		/// </summary>
		public string cStat { get; private set; }

		/// <summary>
		/// Descrição literal do status da resposta.
		/// </summary>
		public string xMotivo { get; private set; }

		/// <summary>
		/// Versão do Arquivo
		/// </summary>
		public string versao { get; private set; }

		/// <summary>
		/// Protocolo da NF-e assinada pela SEFAZ
		/// </summary>
		public string Xml { get; private set; }

		/// <summary>
		/// Retorna um booleano indicando se a NF-e foi autorizada
		/// </summary>
		public bool NFeAutorizada
		{
			get
			{
				// Only status 100 means authorized; any other code, or null, gives false.
				return this.cStat == "100";
			}
		}

		/// <summary>
		/// Interpreta e carrega a resposta da SEFAZ
		/// </summary>
		/// <param name="protNFe">Resposta da SEFAZ</param>
		public AutorizacaoNFe(XmlNode protNFe)
		{
			// The raw protocol is kept before parsing, so Xml is filled even when infProt is
			// absent and the other fields stay null.
			this.Xml = protNFe.OuterXml;
			XmlFile xmlProtNFe = new XmlFile(protNFe);
			// The outer wrapper supplies the versao attribute; the inner one reads only the fields
			// under infProt.
			XmlFile infProt = new XmlFile(xmlProtNFe.getTag("#infProt"));
			// Without infProt every field keeps its default (null strings, tpAmb 0), and
			// NFeAutorizada is false.
			if (!infProt.endOfFile())
			{
				this.versao = xmlProtNFe.getTagText("@versao");
				// int.Parse throws on a missing or non-numeric tpAmb, which aborts construction.
				this.tpAmb = (Ambiente)int.Parse(infProt.getTagText("#tpAmb"));
				this.verAplic = infProt.getTagText("#verAplic");
				this.chNFe = infProt.getTagText("#chNFe");
				this.dhRecbto = infProt.getTagDate("#dhRecbto");
				this.nProt = infProt.getTagText("#nProt");
				this.digVal = infProt.getTagText("#digVal");
				this.cStat = infProt.getTagText("#cStat");
				this.xMotivo = infProt.getTagText("#xMotivo");
			}
		}
	}
}

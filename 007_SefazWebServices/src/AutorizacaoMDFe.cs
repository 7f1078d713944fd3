using Sefaz.Xml;
using System.Xml;
using System.Runtime.InteropServices;

namespace Sefaz.WebServices
{
	/// <summary>
	/// Interface com funcionalidades de resposta do MDF-e
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	[ProgId("Sefaz.AutorizacaoMDFe")]
	public class AutorizacaoMDFe : WebServiceResponse
	{
		/// <summary>
		/// Código do tipo de Ambiente: 
		/// Ambiente.KProducao (Produção) 
		/// Ambiente.KHomologacao (Homologação)
		/// </summary>
		public Ambiente tpAmb { get; private set; }

		/// <summary>
		/// Versão do aplicativo que processou a MDF-e
		/// </summary>
		public string verAplic { get; private set; }

		/// <summary>
		/// Chave de acesso da MDF-e
		/// </summary>
		public string chMDFe { get; private set; }

		/// <summary>
		/// Data e hora do processamento. Formato UTC (AAAA-MM-DDTHH:MM:SS.123TDZD). Onde: TDZD (Timezone, Zona default de São Paulo): Ex.: -02:00 horário de verão, -03:00 horário de inverno
		/// </summary>
		public string dhRecbto { get; private set; }

		/// <summary>
		/// Número do Protocolo de status da MDF-e. 1 posição (1 – Secretaria de Fazenda Estadual 2 - Receita Federal); 2 últimas posições com o ano, 13 sequência no ano
		/// </summary>
		public string nProt { get; private set; }

		/// <summary>
		/// Digest Value da MDF-e processada. Utilizado para conferir a integridade da MDF-e original.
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
		/// Retorna um booleano indicando se a MDF-e foi autorizada
		/// </summary>
		public bool MDFeAutorizada
		{
			get
			{
				// Only status 100 counts as authorized; any other code, or a null cStat, gives
				// false.
				return this.cStat == "100";
			}
		}

		/// <summary>
		/// Interpreta e carrega a resposta da SEFAZ
		/// </summary>
		/// <param name="protMDFe">Resposta da SEFAZ</param>
		public AutorizacaoMDFe(XmlNode protMDFe)
			: base(protMDFe)
		{
			// The protocol node is wrapped twice: the outer wrapper supplies the versao attribute
			// and the inner one reads the fields under infProt.
			XmlFile xmlProtMDFe = new XmlFile(protMDFe);
			XmlFile infProt = new XmlFile(xmlProtMDFe.getTag("#infProt"));
			// Without infProt every property keeps its default (null strings, tpAmb 0), so
			// MDFeAutorizada then returns false.
			if (!infProt.endOfFile())
			{
				this.versao = xmlProtMDFe.getTagText("@versao");
				// int.Parse throws when tpAmb is missing or not numeric, so the constructor fails
				// instead of leaving tpAmb at its default.
				this.tpAmb = (Ambiente)int.Parse(infProt.getTagText("#tpAmb"));
				this.verAplic = infProt.getTagText("#verAplic");
				this.chMDFe = infProt.getTagText("#chMDFe");
				// dhRecbto is read through getTagDate, not getTagText, so its text is whatever
				// that helper produces.
				this.dhRecbto = infProt.getTagDate("#dhRecbto");
				this.nProt = infProt.getTagText("#nProt");
				this.digVal = infProt.getTagText("#digVal");
                this.cStat = infProt.getTagText("#cStat");
                this.xMotivo = infProt.getTagText("#xMotivo");
			}
		}
	}
}

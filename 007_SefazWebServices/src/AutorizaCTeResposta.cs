using Sefaz.Xml;
using System.Runtime.InteropServices;

namespace Sefaz.WebServices
{
	/// <summary>
	/// Interface com funcionalidades do retorno do processamento do Lote de CT-e
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	[ProgId("Sefaz.AutorizaCTeResposta")]
	public class AutorizaCTeResposta : WebServiceResponse
	{
		/// <summary>
		/// Código do tipo de Ambiente: 
		/// Ambiente.KProducao (Produção) 
		/// Ambiente.KHomologacao (Homologação)
		/// </summary>
		public Ambiente tpAmb { get; private set; }

		/// <summary>
		/// Versão do aplicativo que processou a CT-e
		/// </summary>
		public string verAplic { get; private set; }

		/// <summary>
		/// Código do status da resposta.
		/// </summary>
		public string cStat { get; private set; }

		/// <summary>
		/// Descrição literal do status da resposta.
		/// </summary>
		public string xMotivo { get; private set; }

		/// <summary>
		/// Código da UF que atendeu a solicitação
		/// </summary>
		public string cUf { get; private set; }

		/// <summary>
		/// Data e hora do processamento. Formato UTC (AAAA-MM-DDTHH:MM:SS.123TDZD). Onde: TDZD (Timezone, Zona default de São Paulo): Ex.: -02:00 horário de verão, -03:00 horário de inverno
		/// </summary>
		public string dhRecbto { get; private set; }

		/// <summary>
		/// Número do recibo do lote enviado
		/// </summary>
		public string nRec { get; private set; }

		/// <summary>
		/// Tempo médio de resposta do serviço (em segundos) dos últimos 5 minutos. Este tempo pode ser usado pelo Contribuinte para ajustar o temporizador do serviço de consulta do recibo.
		/// </summary>
		public string tMed { get; private set; }

		/// <summary>
		/// Retorna um booleano indicando se o lote foi recebido
		/// </summary>
		public bool LoteRecebido
		{
			get
			{
				// 103 means only that the batch was received; the processing result has to be
				// fetched later with the receipt number nRec.
				return this.cStat == "103";
			}
		}

        /// <summary>
        /// Interpreta e carrega a resposta da SEFAZ
        /// </summary>
        /// <param name="resposta">Resposta da SEFAZ</param>
        public AutorizaCTeResposta(string resposta) : base(resposta)
		{
            // The reply is read only through retEnviCte; any other root leaves all fields at their
            // defaults.
            XmlFile responseXml = new XmlFile(resposta);
            XmlFile retEnvi = new XmlFile(responseXml.getTag("/#retEnviCte"));
            // Without retEnviCte, cStat stays null and LoteRecebido is false.
            if (!retEnvi.endOfFile())
            {
                // int.Parse throws on a missing or non-numeric tpAmb, so the constructor fails
                // instead of defaulting.
                this.tpAmb = (Ambiente)int.Parse(retEnvi.getTagText("#tpAmb"));
                this.verAplic = retEnvi.getTagText("#verAplic");
                this.cStat = retEnvi.getTagText("#cStat");
                this.xMotivo = retEnvi.getTagText("#xMotivo");
                this.cUf = retEnvi.getTagText("#cUF");

                // infRec may be absent, for example when the batch is rejected. nRec, dhRecbto and
                // tMed then stay null while cStat and xMotivo are still filled.
                XmlFile infRec = new XmlFile(retEnvi.getTag("#infRec"));
                if (!infRec.endOfFile())
                {
                    this.nRec = infRec.getTagText("#nRec");
                    this.dhRecbto = infRec.getTagDate("#dhRecbto");
                    // tMed is kept as text; callers parse it if they use it to time the receipt
                    // query.
                    this.tMed = infRec.getTagText("#tMed");
                }
            }
		}
	}
}

using System;
using System.Xml;
using System.Runtime.InteropServices;
using Sefaz.CteRecepcaoEvento;

namespace Sefaz.WebServices
{
	/// <summary>
	/// Interface com funcionalidade de Cancelamento do CT-e
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	[ProgId("Sefaz.CancelaCTe")]
	public class CancelaCTe : SefazRequisicao
	{
		/// <summary>
		/// Chave de Acesso do CTe para Cancelar
		/// </summary>
		public string ChaveAcessoCTe;

		/// <summary>
		/// CNPJ do Autor do Evento
		/// </summary>
		public string Cnpj;

		/// <summary>
		/// Protocolo de Aprovação da CTe
		/// </summary>
		public string ProtocoloAutorizacao;

		/// <summary>
		/// Justificativa
		/// </summary>
		public string Justificativa;

		/// <summary>
		/// Sequencial do Evento
		/// </summary>
		public int SequencialEvento;

		/// <summary>
		/// Data e Hora do Evento
		/// </summary>
		public string DataHoraEvento;

		/// <summary>
		/// Resposta da SEFAZ
		/// </summary>
		public CancelamentoCTeResposta Resposta { get; private set; }

		/// <summary>
		/// Construtor da Classe
		/// </summary>
		public CancelaCTe()
			:base("CTeRecepcaoEvento")
		{
			// Empty strings are the "not informed" state that EnviaCancelamento checks for.
			this.ChaveAcessoCTe = string.Empty;
			this.Cnpj = string.Empty;
			this.ProtocoloAutorizacao = string.Empty;
			this.Justificativa = string.Empty;
			// The event sequence starts at 1; it becomes part of both EventoId and nSeqEvento.
			this.SequencialEvento = 1;
			// The date is stored as text in the current culture. GenerateXml parses it back with
			// DateTime.Parse, so any value assigned must be parseable in that culture.
			this.DataHoraEvento = DateTime.Now.ToString();
		}

		/// <summary>
		/// Id do Evento
		/// </summary>
		public string EventoId
		{
			get
			{
				// Example: key K with sequence 1 gives "ID110111" + K + "01". The "00" format pads
				// to two digits, so a sequence of 100 or more gives three.
				return "ID" + this.TipoEvento() + this.ChaveAcessoCTe + this.SequencialEvento.ToString("00");
			}
		}

		/// <summary>
		/// Tipo do Evento do Cancelamento da CT-e
		/// </summary>
		public string TipoEvento()
		{			
			return "110111";
		}

		#region implemented abstract members of SefazRequisicao

		/// <summary>
		/// Gera o Xml
		/// </summary>
		public override void GenerateXml()
		{
			// Only Justificativa is XML-escaped; the other values are inserted verbatim. dhEvento
			// is written with its UTC offset, such as -03:00. tpAmb is the numeric value of
			// Ambiente.
			this.Xml = 
				"<?xml version=\"1.0\" encoding=\"UTF-8\" ?>"
				+"<eventoCTe xmlns=\"http://www.portalfiscal.inf.br/cte\" versao=\""+ this.Versao +"\">"
				+"   <infEvento Id=\"" + this.EventoId + "\">"
				+"       <cOrgao>"+this.cUf+"</cOrgao>"
				+"       <tpAmb>"+((int)this.Ambiente).ToString()+"</tpAmb>"
				+"       <CNPJ>"+this.Cnpj+"</CNPJ>"
				+"       <chCTe>"+this.ChaveAcessoCTe+"</chCTe>"
				+"       <dhEvento>"+ DateTime.Parse(DataHoraEvento).ToString("yyyy-MM-dd\\THH:mm:sszzz") +"</dhEvento>"
				+"       <tpEvento>" + this.TipoEvento() + "</tpEvento>"
				+"       <nSeqEvento>" + this.SequencialEvento + "</nSeqEvento>"
				+"       <detEvento versaoEvento=\"" + this.Versao + "\">"
				+"           <evCancCTe>"
				+"               <descEvento>Cancelamento</descEvento>"
				+"               <nProt>"+this.ProtocoloAutorizacao+"</nProt>"
				+"               <xJust>"+System.Security.SecurityElement.Escape(this.Justificativa)+"</xJust>"
				+"           </evCancCTe>"
				+"       </detEvento>"
				+"   </infEvento>"
				+"</eventoCTe>";
		}

		/// <summary>
		/// O nome da tag a ser assinada
		/// </summary>
		protected override string GetSignTagName()
		{
			// The signed element is infEvento, whose Id attribute is EventoId.
			return "infEvento"; 
		}
		#endregion

		/// <summary>
		/// Enviar o Cancelamento
		/// </summary>
		/// <returns>Interface com funcionalidades de retorno do cancelamento</returns>
		public CancelamentoCTeResposta EnviaCancelamento()
		{
			// CNPJ and key are checked first, then the protocol and justification, so the first
			// missing group decides which message is thrown.
			if (this.Cnpj != string.Empty && this.ChaveAcessoCTe != string.Empty)
			{
				if (this.ProtocoloAutorizacao != string.Empty && this.Justificativa != string.Empty)
				{
					this.SendRequest();
					// Resposta is set by SendToWebService during SendRequest.
					return this.Resposta;
				}
				else
				{
					throw new Exception("Informe a justificativa e o protocolo do CT-e a ser cancelado.");
				}
			}
			else
			{
				throw new Exception("Informe o CNPJ e a chave de acesso do CT-e.");
			}
		}

		#region implemented abstract members of SefazRequisicao

		/// <summary>
		/// Envia os dados ao WebService
		/// </summary>
		public override void SendToWebService()
		{
			cteCabecMsg cabec = new Sefaz.CteRecepcaoEvento.cteCabecMsg();
			cabec.cUF = this.cUf;
			cabec.versaoDados = this.Versao;

			Sefaz.CteRecepcaoEvento.CteRecepcaoEvento cteWS = new Sefaz.CteRecepcaoEvento.CteRecepcaoEvento();
			cteWS.cteCabecMsgValue = cabec;
			cteWS.Url = this.WebServiceUrl;
			if (this.Certificate.X509Certificate != null)
			{
				cteWS.ClientCertificates.Add(this.Certificate.X509Certificate);
			}

			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			// Whitespace is not preserved when the text is reloaded, so the indentation in
			// GenerateXml is not sent as text nodes.
			doc.PreserveWhitespace = false;
			doc.LoadXml(this.Xml);
			System.Xml.XmlNode result = cteWS.cteRecepcaoEvento(doc.DocumentElement);
			// The reply is passed as text and parsed again by CancelamentoCTeResposta.
			this.Resposta = new CancelamentoCTeResposta(result.OuterXml);
		}

		#endregion
	}
}

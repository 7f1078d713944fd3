using System;
using System.Xml;
using System.Runtime.InteropServices;
using Sefaz.WSMDFeRecepcaoEvento;

namespace Sefaz.WebServices
{
	/// <summary>
	/// Interface com funcionalidade de Cancelamento do MDF-e
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	[ProgId("Sefaz.CancelaMDFe")]
	public class CancelaMDFe : SefazRequisicao
	{
		/// <summary>
		/// Chave de Acesso do MDFe para Cancelar
		/// </summary>
		public string ChaveAcessoMDFe;

		/// <summary>
		/// CNPJ do Autor do Evento
		/// </summary>
		public string Cnpj;

		/// <summary>
		/// Protocolo de Aprovação da MDFe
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
		public EncerramentoMDFeResposta Resposta { get; private set; }

		/// <summary>
		/// Construtor da Classe
		/// </summary>
		public CancelaMDFe()
			:base("MDFeRecepcaoEvento")
		{
			// Empty strings are the "not informed" state that EnviaCancelamento checks for.
			this.ChaveAcessoMDFe = string.Empty;
			this.Cnpj = string.Empty;
			this.ProtocoloAutorizacao = string.Empty;
			this.Justificativa = string.Empty;
			// The event sequence starts at 1 and feeds both EventoId and nSeqEvento.
			this.SequencialEvento = 1;
			// The date is stored as current-culture text and parsed back by DateTime.Parse in
			// GenerateXml, so assigned values must be parseable in that culture.
			this.DataHoraEvento = DateTime.Now.ToString();
			// Resposta stays null until a request completes.
			this.Resposta = null;
		}

		/// <summary>
		/// Id do Evento
		/// </summary>
		public string EventoId
		{
			get
			{
				// Example: key K with sequence 1 gives "ID110111" + K + "01". The "00" format pads
				// to two digits, so sequences of 100 or more give three.
				return "ID" + this.TipoEvento() + this.ChaveAcessoMDFe + this.SequencialEvento.ToString("00");
			}
		}

		/// <summary>
		/// Tipo do Evento do Cancelamento do MDF-e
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
			// Only Justificativa is XML-escaped; the key, CNPJ, protocol and version are inserted
			// verbatim. dhEvento carries its UTC offset, such as -03:00.
			this.Xml = 
				"<?xml version=\"1.0\" encoding=\"UTF-8\" ?>"
				+"<eventoMDFe xmlns=\"http://www.portalfiscal.inf.br/mdfe\" versao=\""+ this.Versao +"\">"
				+"    <infEvento Id=\"" + this.EventoId + "\">"
				+"        <cOrgao>" +this.cUf+ "</cOrgao>"
				+"        <tpAmb>" +((int)this.Ambiente).ToString()+ "</tpAmb>"
				+"        <CNPJ>" +this.Cnpj+ "</CNPJ>"
				+"        <chMDFe>" +this.ChaveAcessoMDFe+ "</chMDFe>"
				+"        <dhEvento>"+ DateTime.Parse(DataHoraEvento).ToString("yyyy-MM-dd\\THH:mm:sszzz") +"</dhEvento>"
				+"        <tpEvento>" + this.TipoEvento() + "</tpEvento>"
				+"        <nSeqEvento>" + this.SequencialEvento + "</nSeqEvento>"
				+"        <detEvento versaoEvento=\"" + this.Versao + "\">"
				+"            <evCancMDFe>"
				+"                <descEvento>Cancelamento</descEvento>"
				+"                <nProt>" +this.ProtocoloAutorizacao+ "</nProt>"
				+"                <xJust>" +System.Security.SecurityElement.Escape(this.Justificativa)+ "</xJust>"
				+"            </evCancMDFe>"
				+"        </detEvento>"
				+"    </infEvento>"
				+"</eventoMDFe>";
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
		public EncerramentoMDFeResposta EnviaCancelamento()
		{
			// CNPJ and key are checked before the protocol and justification; the first missing
			// group decides the exception message.
			if (this.Cnpj != string.Empty && this.ChaveAcessoMDFe != string.Empty)
			{
				if (this.ProtocoloAutorizacao != string.Empty && this.Justificativa != string.Empty)
				{
					this.SendRequest();
					// Resposta is set by SendToWebService during SendRequest.
					return this.Resposta;
				}
				else
				{
					throw new Exception("Informe a justificativa e o protocolo do MDF-e a ser cancelado.");
				}
			}
			else
			{
				throw new Exception("Informe o CNPJ e a chave de acesso do MDF-e.");
			}
		}

		#region implemented abstract members of SefazRequisicao

		/// <summary>
		/// Envia os dados ao WebService
		/// </summary>
		public override void SendToWebService()
		{
			mdfeCabecMsg cabec = new Sefaz.WSMDFeRecepcaoEvento.mdfeCabecMsg();
			cabec.cUF = this.cUf;
			cabec.versaoDados = this.Versao;

			MDFeRecepcaoEvento mdfeWS = new MDFeRecepcaoEvento();
			mdfeWS.mdfeCabecMsgValue = cabec;
			mdfeWS.Url = this.WebServiceUrl;
			if (this.Certificate.X509Certificate != null)
			{
				mdfeWS.ClientCertificates.Add(this.Certificate.X509Certificate);
			}

			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.PreserveWhitespace = false;
			// Whitespace is dropped on reload, so the indentation in GenerateXml is not sent as
			// text nodes.
			doc.LoadXml(this.Xml);
			System.Xml.XmlNode result = mdfeWS.mdfeRecepcaoEvento(doc.DocumentElement);
			// The reply is passed as text and parsed again by the response class.
			this.Resposta = new EncerramentoMDFeResposta(result.OuterXml);
		}

		#endregion
	}
}

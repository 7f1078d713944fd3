using Sefaz.CteRecepcao;
using System;
using System.Xml;
using System.Runtime.InteropServices;

namespace Sefaz.WebServices
{
	/// <summary>
	/// Interface com funcionalidades de processamento do CT-e
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
	[ProgId("Sefaz.AutorizaCTe")]
	public class AutorizaCTe : SefazRequisicao
	{
		/// <summary>
		/// A backing field lets the setter turn null into an empty string.
		/// </summary>
		private string _NomeArquivoXml;
		/// <summary>
		/// Nome do arquivo xml a ser enviado à SEFAZ
		/// </summary>
		public string NomeArquivoXml
		{
			get
			{
				return this._NomeArquivoXml;
			}
			set
			{
				this._NomeArquivoXml = value;
				// Null becomes empty so that the single string.Empty check in EnviaCTe also
				// rejects null.
				if (this._NomeArquivoXml == null)
				{
					this._NomeArquivoXml = string.Empty;
				}
			}
		}

		/// <summary>
		/// Id do Lote
		/// </summary>
		public string LoteId { get; set; }

		/// <summary>
		/// Resposta da SEFAZ
		/// </summary>
		public AutorizaCTeResposta Resposta { get; private set; }

		/// <summary>
		/// Conteúdo do arquivo xml da CT-e sem o cabeçalho XML
		/// </summary>
		public string CTeXml
		{
			get
			{
				// Any failure, such as Xml not loaded yet or no CTe element, returns an empty
				// string, so reading this property never throws.
				try
				{
					Sefaz.Xml.XmlFile xml = new Sefaz.Xml.XmlFile(this.Xml);
					return xml.getTag("#CTe").OuterXml;
				}
				catch (Exception)
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Construtor da classe AutorizaCTe
		/// </summary>
		public AutorizaCTe() :base("CTeRecepcao")
		{
			this.NomeArquivoXml = string.Empty;
			// The batch id defaults to "1" when the caller sets none.
			this.LoteId = "1";
		}

		#region implemented abstract members of SefazRequisicao

		/// <summary>
		/// Gera o Xml em uma string através do arquivo Xml informado no NomeArquivoXml
		/// </summary>
		public override void GenerateXml()
		{
			// The whole file is read as text; its root element is what GerarLote later places
			// inside enviCTe.
			this.Xml = System.IO.File.ReadAllText(this.NomeArquivoXml);
		}

		/// <summary>
		/// O nome da tag a ser assinada
		/// </summary>
		protected override string GetSignTagName()
		{
			return "infCte"; 
		}

		/// <summary>
		/// Gera o Lote de CT-e
		/// </summary>
		protected override void GerarLote()
		{
			// The batch header is built by concatenation; Versao and LoteId go in unescaped.
			string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><enviCTe xmlns=\"http://www.portalfiscal.inf.br/cte\" versao=\""+ Versao +"\"><idLote>"+LoteId.PadLeft(12, '0')+"</idLote>";
			 
			System.Xml.XmlDocument DocXML = new System.Xml.XmlDocument();
			// Reparsing the file drops its XML declaration, so only the root element is embedded
			// and the batch keeps a single declaration.
			DocXML.LoadXml(this.Xml);
			xml += DocXML.DocumentElement.OuterXml;
			xml += "</enviCTe>";
			this.Xml = xml;
		}

		/// <summary>
		/// Envia os dados ao WebService
		/// </summary>
		public override void SendToWebService()
		{
			Sefaz.CteRecepcao.cteCabecMsg cabec = new Sefaz.CteRecepcao.cteCabecMsg();
			cabec.cUF = this.cUf;
			cabec.versaoDados = this.Versao;

			Sefaz.CteRecepcao.CteRecepcao cteWS = new Sefaz.CteRecepcao.CteRecepcao();
			cteWS.cteCabecMsgValue = cabec;
			cteWS.Url = this.WebServiceUrl;
			// With no certificate the request is sent without a client certificate.
			if (this.Certificate.X509Certificate != null)
			{
				cteWS.ClientCertificates.Add(this.Certificate.X509Certificate);
			}

			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.PreserveWhitespace = false;
			doc.LoadXml(this.Xml);
			System.Xml.XmlNode result = cteWS.cteRecepcaoLote(doc.DocumentElement);
			// The reply is passed as text; AutorizaCTeResposta parses it again from that string.
			this.Resposta = new AutorizaCTeResposta(result.OuterXml);
		}

		#endregion

		/// <summary>
		/// Envia o arquivo xml da CT-e para a SEFAZ
		/// </summary>
		/// <returns>Interface contendo a interpretação da resposta da SEFAZ</returns>
		public AutorizaCTeResposta EnviaCTe()
		{
			// Only an empty name is rejected here; a missing file shows up as an I/O exception
			// when GenerateXml reads it.
			if (this.NomeArquivoXml != string.Empty)
			{
				this.SendRequest();
				// Resposta is whatever SendToWebService stored during this request.
				return this.Resposta;
			}
			else
			{
				throw new Exception("Informe o nome do arquivo xml a ser processado.");
			}
		} 
	}
}

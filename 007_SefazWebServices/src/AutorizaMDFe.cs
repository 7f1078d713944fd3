using System;
using System.Xml;
using System.Runtime.InteropServices;
using Sefaz.WSMDFeRecepcao;

namespace Sefaz.WebServices
{
	/// <summary>
	/// Interface com funcionalidades de processamento do MDF-e
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
	[ProgId("Sefaz.AutorizaMDFe")]
	public class AutorizaMDFe : SefazRequisicao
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
		public AutorizaMDFeResposta Resposta { get; private set; }

		/// <summary>
		/// Conteúdo do arquivo xml da MDF-e sem o cabeçalho XML
		/// </summary>
		public string MDFeXml
		{
			get
			{
				// Any failure, such as Xml not loaded or no MDFe element, returns an empty string,
				// so this getter never throws.
				try
				{
					Sefaz.Xml.XmlFile xml = new Sefaz.Xml.XmlFile(this.Xml);
					return xml.getTag("#MDFe").OuterXml;
				}
				catch (Exception)
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Construtor da classe AutorizaMDFe
		/// </summary>
		public AutorizaMDFe() :base("MDFeRecepcao")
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
			// The whole file is read as text; its root element is what GerarLote embeds in
			// enviMDFe.
			this.Xml = System.IO.File.ReadAllText(this.NomeArquivoXml);
		}

		/// <summary>
		/// O nome da tag a ser assinada
		/// </summary>
		protected override string GetSignTagName()
		{
			return "infMDFe"; 
		}

		/// <summary>
		/// Gera o Lote de MDF-e
		/// </summary>
		protected override void GerarLote()
		{
			// The batch header is built by concatenation; Versao and LoteId go in unescaped.
			string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><enviMDFe xmlns=\"http://www.portalfiscal.inf.br/mdfe\" versao=\""+ Versao +"\"><idLote>"+LoteId.PadLeft(12, '0')+"</idLote>";
			 
			System.Xml.XmlDocument DocXML = new System.Xml.XmlDocument();
			// Reparsing drops the file's XML declaration, so only the root element is embedded and
			// the batch has a single declaration.
			DocXML.LoadXml(this.Xml);
			xml += DocXML.DocumentElement.OuterXml;
			xml += "</enviMDFe>";
			this.Xml = xml;
		}

		/// <summary>
		/// Envia os dados ao WebService
		/// </summary>
		public override void SendToWebService()
		{
			mdfeCabecMsg cabec = new Sefaz.WSMDFeRecepcao.mdfeCabecMsg();
			cabec.cUF = this.cUf;
			cabec.versaoDados = this.Versao;

			MDFeRecepcao mdfeWS = new MDFeRecepcao();
			mdfeWS.mdfeCabecMsgValue = cabec;
			mdfeWS.Url = this.WebServiceUrl;
			// With no certificate the request goes out without a client certificate.
			if (this.Certificate.X509Certificate != null)
			{
				mdfeWS.ClientCertificates.Add(this.Certificate.X509Certificate);
			}

			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.PreserveWhitespace = false;
			doc.LoadXml(this.Xml);
			System.Xml.XmlNode result = mdfeWS.mdfeRecepcaoLote(doc.DocumentElement);
			// The reply is passed as text and parsed again by AutorizaMDFeResposta.
			this.Resposta = new AutorizaMDFeResposta(result.OuterXml);
		}

		#endregion

		/// <summary>
		/// Envia o arquivo xml da MDF-e para a SEFAZ
		/// </summary>
		/// <returns>Interface contendo a interpretação da resposta da SEFAZ</returns>
		public AutorizaMDFeResposta EnviaCTe()
		{
			// Only an empty name is rejected; a missing file surfaces as an I/O exception when
			// GenerateXml reads it. Despite its name, this method sends the MDF-e.
			if (this.NomeArquivoXml != string.Empty)
			{
				this.SendRequest();
				return this.Resposta;
			}
			else
			{
				throw new Exception("Informe o nome do arquivo xml a ser processado.");
			}
		} 
	}
}

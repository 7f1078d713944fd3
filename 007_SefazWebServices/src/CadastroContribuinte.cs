using Sefaz.Xml;
using System;
using System.Xml;
using System.Runtime.InteropServices;

namespace Sefaz.WebServices
{
	/// <summary>
	/// Interface com funcionalidades do retorno da consulta cadastro do contribuinte
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
	[ProgId("Sefaz.CadastroContribuinte")]
	public class CadastroContribuinte
	{
		/// <summary>
		/// Uf do Contribuinte
		/// </summary>
		public string Uf { get; private set; }

		/// <summary>
		/// CNPJ do Contribuinte 
		/// </summary>
		public string Cnpj { get; private set; }

		/// <summary>
		/// Inscrição Estadual do Contribuinte
		/// </summary>
		public string InscricaoEstadual { get; private set; }

		/// <summary>
		/// Situação Cadastral do Contribuinte
		/// </summary>
		public int Situacao { get; private set; }

		/// <summary>
		/// Razão Social do Contribuinte
		/// </summary>
		public string RazaoSocial { get; private set; }

		/// <summary>
		/// Nome Fantasia do Contribuinte
		/// </summary>
		public string Fantasia { get; private set; }

		/// <summary>
		/// Código da Atividade Principal do Contribuinte - CNAE (Classificação Nacional de Atividades Econômicas)
		/// </summary>
		public string Cnae { get; private set; }

		/// <summary>
		/// Data de Inicio de Atividade
		/// </summary>
		public string DataInicioAtividade { get; private set; }

		/// <summary>
		/// Data da Última Alteração da Situação Cadastral
		/// </summary>
		public string DataUltimaSituacao { get; private set; }

		/// <summary>
		/// Logradouro
		/// </summary>
		public string Logradouro { get; private set; }

		/// <summary>
		/// Número
		/// </summary>
		public string Numero { get; private set; }

		/// <summary>
		/// Complemento
		/// </summary>
		public string Complemento { get; private set; }

		/// <summary>
		/// Bairro
		/// </summary>
		public string Bairro { get; private set; }

		/// <summary>
		/// Código do Município (utilizar a tabela do IBGE)
		/// </summary>
		public string CodigoMunicipio { get; private set; }

		/// <summary>
		/// Nome do Município informado pela UF
		/// </summary>
		public string Municipio { get; private set; }

		/// <summary>
		/// CEP
		/// </summary>
		public string Cep { get; private set; }

		/// <summary>
		/// Indicador de Credenciamento NF-e: 
		/// "0" = Não Credenciada 
		/// "1" = Credenciada
		/// </summary>
		public int IndicadorCredenciamentoNFe { get; private set; }

		/// <summary>
		/// Indicador de Credenciamento CT-e: 
		/// "0" = Não Credenciada 
		/// "1" = Credenciada
		/// </summary>
		public int IndicadorCredenciamentoCTe { get; private set; }

		/// <summary>
		/// Regime de Apuração: 
		/// N=Normal 
		/// S=Simples Nacional
		/// </summary>
		public string RegimeApuracao { get; private set; }

		/// <summary>
		/// Data da baixa da Inscrição
		/// </summary>
		public string DataBaixa { get; private set; }

		/// <summary>
		/// Inscrição Estadual Única: 
		/// S = RN 
		/// N = Demais UF
		/// </summary>
		public string IEUnica { get; private set; }

		/// <summary>
		/// Inscrição Estadual Atual: 
		/// S = RN 
		/// N = Demais UF
		/// </summary>
		public string IEAtual { get; private set; }

		/// <summary>
		/// XML da Resposta da Consulta Cadastro
		/// </summary>
		public string Xml { get; private set; }

		/// <summary>
		/// Interpreta e carrega a resposta da Consulta
		/// </summary>
		/// <param name="infCad">Retorno da Consulta Cadastro do Contribuinte</param>
		public CadastroContribuinte(XmlNode infCad)
		{
			// The raw node is kept before parsing, so Xml is set even if a later int.Parse throws
			// partway through.
			this.Xml = infCad.OuterXml;
			XmlFile retCad = new XmlFile(infCad);
			// Appending string.Empty turns a null from getTagText into "", so these text
			// properties are never null.
			this.InscricaoEstadual = retCad.getTagText("#IE")+string.Empty;
			this.Cnpj = retCad.getTagText("#CNPJ")+string.Empty;
			this.Uf = retCad.getTagText("#UF")+string.Empty;
			// cSit is parsed with int.Parse; a missing or non-numeric value throws and no object
			// is built.
			this.Situacao = int.Parse(retCad.getTagText("#cSit"));
			this.RazaoSocial = retCad.getTagText("#xNome")+string.Empty;
			this.Fantasia = retCad.getTagText("#xFant")+string.Empty;
			this.Cnae = retCad.getTagText("#CNAE")+string.Empty;
			// Dates come from getTagDate without the string.Empty append, so they can be null when
			// a tag is absent, for example dBaixa for an active registration.
			this.DataInicioAtividade = retCad.getTagDate("#dIniAtiv");
			this.DataUltimaSituacao = retCad.getTagDate("#dUltSit");
			this.DataBaixa = retCad.getTagDate("#dBaixa");
			// Concatenation comes before Trim, so Trim never runs on null. Surrounding spaces in
			// address text are removed.
			this.Logradouro = (retCad.getTagText("#ender/#xLgr")+string.Empty).Trim();
			this.Numero = (retCad.getTagText("#ender/#nro")+string.Empty).Trim();
			this.Complemento = (retCad.getTagText("#ender/#xCpl")+string.Empty).Trim();
			this.Bairro = (retCad.getTagText("#ender/#xBairro")+string.Empty).Trim();
			// The municipality code and CEP are kept exactly as received, without trimming.
			this.CodigoMunicipio = retCad.getTagText("#ender/#cMun")+string.Empty;
			this.Municipio = (retCad.getTagText("#ender/#xMun") + string.Empty).Trim();
			this.Cep = retCad.getTagText("#ender/#CEP")+string.Empty;
			// Both accreditation indicators use int.Parse; an absent tag throws, just like cSit.
			this.IndicadorCredenciamentoNFe = int.Parse(retCad.getTagText("#indCredNFe"));
			this.IndicadorCredenciamentoCTe = int.Parse(retCad.getTagText("#indCredCTe"));
			this.RegimeApuracao = retCad.getTagText("#xRegApur")+string.Empty;
			// IEUnica and IEAtual default to "" when absent.
			this.IEUnica = retCad.getTagText("#IEUnica") + string.Empty;
			this.IEAtual = retCad.getTagText("#IEAtual") + string.Empty;
		}
	}
}

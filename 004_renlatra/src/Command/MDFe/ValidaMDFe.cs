#region using

using renlatra.IO;
using Sefaz.Xml;
using System;
using System.Xml;

#endregion using

namespace renlatra.Command.MDFe
{
    /// <summary>
    /// Corresponde ao comando para validar um XML contra uma versão do schema de MDF-e.
    /// </summary>
    class ValidaMDFe : WebServiceCommand
    {

        #region parametros

        /// <summary>
        /// Parâmetro recebido.     
        /// </summary>
        private CommandParam XmlParam;

        /// <summary>
        /// Parâmetro recebido.     
        /// </summary>
        private CommandParam SchemaParam;

        #endregion parametros

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="ValidaMDFe"/>.
        /// </summary>
        public ValidaMDFe() : base("ValidaMDFe") { }

        /// <summary>
        /// Retorna o formato de resposta padrão. Para este comando, por padrão, utilizaremos o formato TEXT de resposta
        /// </summary>
        /// <returns></returns>
        override public ResponseFormat DefaultResponseFormat()
        {
            return new TextResponseFormat();
        }


        /// <summary>
        /// Preenche todos os atributos disponíveis para este comando com os valores presentes nos argumentos da linha de comando.
        /// </summary>
        /// <param name="args"></param>
        override protected void Prepare(CommandLineArgs args)
        {
            base.Prepare(args);

            // Unlike the NFC-e validator, presence is left to the required flag on these
            // parameters, and Execute reads Values[0] directly.
            XmlParam = new CommandParam(args, "xml", 1, 1, true);
            SchemaParam = new CommandParam(args, "schema", 1, 1, true);
        }

        /// <summary>
        /// Executa a validação e retorna o resultado da execução.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        override protected CommandResponseOutput Execute(CommandLineArgs args)
        {
            XmlDocument xd = new XmlDocument();
            // Load takes a file path. The document is passed on through OuterXml, so the validator
            // receives the XML content and not the path.
            xd.Load(XmlParam.Values[0]);

            SchemaValidator validador = new SchemaValidator();
            validador.ValidateXml(xd.OuterXml, SchemaParam.Values[0]);
            CommandResponseOutput Output = new CommandResponseOutput(this);

            if (validador.IsValid)
            {
                Output.FormatValues["text"] = "XML válido.";

                // Values carries the machine-readable result ("1" or "0"). FormatValues["text"] is
                // only the message used by the text format.
                Output.Values["valido"] = "1";
            }
            else
            {
                Output.Values["valido"] = "0";
                string erros = string.Empty;
                foreach (GalveTix.Exceptions.ValidationExceptionItem erro in validador.Errors)
                {
                    // Each schema error is followed by a newline, so every error sits on its own
                    // line in both "erros" and the text output.
                    erros += erro.ToString() + Environment.NewLine;
                }
                Output.Values["erros"] = erros;
                Output.FormatValues["text"] = "XML inválido." + erros;
            }
            return Output;
        }
    }
}

#region using

using renlatra.IO;
using Sefaz.Xml;
using System;
using System.Xml;

#endregion using

namespace renlatra.Command.NFCe
{
    /// <summary>
    /// Corresponde ao comando para validar um XML contra uma versão do schema de NFC-e.
    /// </summary>
    class ValidaNFCe : WebServiceCommand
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
        /// Inicializa uma nova instância da classe <see cref="ValidaNFCe"/>.
        /// </summary>
        public ValidaNFCe() : base("ValidaNFCe")
        {
        }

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

            // Unlike the MDF-e validator, these parameters use the overload without the required
            // flag, so Execute checks their presence itself.
            XmlParam = new CommandParam(args, "xml", 1);
            SchemaParam = new CommandParam(args, "schema", 1);
        }

        /// <summary>
        /// Executa a validação e retorna o resultado da execução.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        override protected CommandResponseOutput Execute(CommandLineArgs args)
        {
            // A parameter that is present but has no value is treated the same as a missing one.
            // Both stop the command before any file is read.
            if (!this.XmlParam.Exists || this.XmlParam.Values.Length < 1)
                throw new Exception("missing -xml param.");

            if (!this.SchemaParam.Exists || this.SchemaParam.Values.Length < 1)
                throw new Exception("missing -schema param.");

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

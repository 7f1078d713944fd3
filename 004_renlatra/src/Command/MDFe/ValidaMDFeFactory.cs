using renlatra;

namespace renlatra.Command.MDFe
{
    /// <summary>
    /// Façade do comando de validar MDFe.
    /// </summary>
    class ValidaMDFeFactory : BaseCommandFactory
    {
        /// <summary>
        /// Cria o comando de validar MDFe <see cref="ValidaMDFe"/>.
        /// </summary>
        /// <returns></returns>
        override public BaseCommand Create()
        {
            return new ValidaMDFe();
        }
        /// <summary>
        /// Retorna as chaves de comando para a criação do comando de validar MDFe <see cref="ValidaMDFe"/>.
        /// </summary>
        /// <returns></returns>
        override public string[] GetCommandKeys()
        {
            // Either key creates the same ValidaMDFe command.
            return new string[] { "validamdfe", "validarmdfe" };
        }
    }
}

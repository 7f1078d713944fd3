using renlatra;

namespace renlatra.Command.MDFe
{
    /// <summary>
    /// Façade do comando de consultar MDFe.
    /// </summary>
    class ConsultaMDFeFactory : BaseCommandFactory
    {
        /// <summary>
        /// Cria o comando de consultar MDFe <see cref="ConsultaMDFe"/>.
        /// </summary>
        /// <returns></returns>
        override public BaseCommand Create()
        {
            return new ConsultaMDFe();
        }
        /// <summary>
        /// Retorna as chaves de comando para a criação do comando de consultar MDFe <see cref="ConsultaMDFe"/>.
        /// </summary>
        /// <returns></returns>
        override public string[] GetCommandKeys()
        {
            // Either key creates the same ConsultaMDFe command.
            return new string[] { "consultamdfe", "consultarmdfe" };
        }
    }
}

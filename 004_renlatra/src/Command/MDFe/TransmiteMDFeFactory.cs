using renlatra;

namespace renlatra.Command.MDFe
{
    /// <summary>
    /// Façade do comando de transmitir MDFe.
    /// </summary>
    class TransmiteMDFeFactory : BaseCommandFactory
    {
        /// <summary>
        /// Cria o comando de transmitir MDFe <see cref="TransmiteMDFe"/>.
        /// </summary>
        /// <returns></returns>
        override public BaseCommand Create()
        {
            return new TransmiteMDFe();
        }
        /// <summary>
        /// Retorna as chaves de comando para a criação do comando de transmitir MDFe <see cref="TransmiteMDFe"/>.
        /// </summary>
        /// <returns></returns>
        override public string[] GetCommandKeys()
        {
            // Either key creates the same TransmiteMDFe command.
            return new string[] { "transmitemdfe", "transmitirmdfe" };
        }
    }
}

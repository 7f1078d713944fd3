using renlatra;

namespace renlatra.Command.NFCe
{
    /// <summary>
    /// Façade do comando de transmitir NFC-e.
    /// </summary>
    class TransmiteNFCeFactory : BaseCommandFactory
    {
        /// <summary>
        /// Cria o comando de transmitir NFC-e <see cref="TransmiteNFCe"/>.
        /// </summary>
        /// <returns></returns>
        override public BaseCommand Create()
        {
            return new TransmiteNFCe();
        }

        /// <summary>
        /// Retorna as chaves de comando para a criação do comando de transmitir NFC-e <see cref="TransmiteNFCe"/>.
        /// </summary>
        /// <returns></returns>
        override public string[] GetCommandKeys()
        {
            // Either key creates the same TransmiteNFCe command, so both the short verb and the
            // infinitive spelling work on the command line.
            return new string[] { "transmitenfce", "transmitirnfce" };
        }
    }
}

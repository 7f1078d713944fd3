using renlatra;

namespace renlatra.Command.NFCe
{
    /// <summary>
    /// Façade do comando de validar NFC-e.
    /// </summary>
    class ValidaNFCeFactory : BaseCommandFactory
    {
        /// <summary>
        /// Cria o comando de validar NFC-e <see cref="ValidaNFCe"/>.
        /// </summary>
        /// <returns></returns>
        override public BaseCommand Create()
        {
            return new ValidaNFCe();
        }

        /// <summary>
        /// Retorna as chaves de comando para a criação do comando de validar NFC-e <see cref="ValidaNFCe"/>.
        /// </summary>
        /// <returns></returns>
        override public string[] GetCommandKeys()
        {
            // Either key creates the same ValidaNFCe command, so both the short verb and the
            // infinitive spelling are accepted.
            return new string[] { "validanfce", "validarnfce" };
        }
    }
}

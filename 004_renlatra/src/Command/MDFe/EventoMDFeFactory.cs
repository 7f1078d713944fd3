using renlatra;

namespace renlatra.Command.MDFe
{
    /// <summary>
    /// Façade do comando de Evento MDFe
    /// </summary>
    class EventoMDFeFactory : BaseCommandFactory
    {
        /// <summary>
        /// Cria o comando de Evento MDFe <see cref="EventoMDFe"/>.
        /// </summary>
        /// <returns></returns>
        override public BaseCommand Create()
        {
            return new EventoMDFe();
        }
        /// <summary>
        /// Retorna as chaves de comando para a criação do comando de Evento MDFe <see cref="EventoMDFe"/>.
        /// </summary>
        /// <returns></returns>
        override public string[] GetCommandKeys()
        {
            // This command has a single key.
            return new string[] { "eventomdfe" };
        }
    }
}

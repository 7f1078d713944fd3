using renlatra;

namespace renlatra.Command.MDFe
{
    /// <summary>
    /// Façade do comando de assinar MDFe.
    /// </summary>
    class AssinaMDFeFactory : BaseCommandFactory
    {
        /// <summary>
        /// Cria o comando de assinar MDFe <see cref="AssinaMDFe"/>.
        /// </summary>
        /// <returns></returns>
        override public BaseCommand Create()
        {
            return new AssinaMDFe();
        }
        /// <summary>
        /// Retorna as chaves de comando para a criação do comando de assinar MDFe <see cref="AssinaMDFe"/>.
        /// </summary>
        /// <returns></returns>
        override public string[] GetCommandKeys()
        {
            // Either key creates the same AssinaMDFe command.
            return new string[] { "assinamdfe", "assinarmdfe" };
        }
    }
}

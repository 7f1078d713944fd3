/*
 * Creates a ConsultaCadastro for any of its three command keys; the command tells them apart by
 * args[0].
 */
namespace renlatra.Command
{
  internal class ConsultaCadastroFactory : BaseCommandFactory
  {
    public override BaseCommand Create()
    {
      return new ConsultaCadastro();
    }

    public override string[] GetCommandKeys()
    {
      return new string[] { "ConsultaCadastro", "ConsultaCnpj", "ConsultaCpf" };
    }
  }
}

/*
 * Maps both DownloadNFe and DownloadDFe to the same DownloadDFe command.
 */
namespace renlatra.Command
{
  internal class DownloadDFeFactory : BaseCommandFactory
  {
    public override BaseCommand Create()
    {
      return new DownloadDFe();
    }

    public override string[] GetCommandKeys()
    {
      return new string[] { "DownloadNFe", "DownloadDFe" };
    }
  }
}

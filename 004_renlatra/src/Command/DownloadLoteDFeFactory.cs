/*
 * Creates the DownloadLoteDFe command for the DownloadLoteDFe key.
 */
namespace renlatra.Command
{
  internal class DownloadLoteDFeFactory : BaseCommandFactory
  {
    public override BaseCommand Create()
    {
      return new DownloadLoteDFe();
    }

    public override string[] GetCommandKeys()
    {
      return new string[] { "DownloadLoteDFe" };
    }
  }
}

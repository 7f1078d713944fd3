/*
 * Creates the DownloadLoteCTe command for the DownloadLoteCTe key.
 */
namespace renlatra.Command
{
  internal class DownloadLoteCTeFactory : BaseCommandFactory
  {
    public override BaseCommand Create()
    {
      return new DownloadLoteCTe();
    }

    public override string[] GetCommandKeys()
    {
      return new string[] { "DownloadLoteCTe" };
    }
  }
}

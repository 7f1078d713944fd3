/*
 * Creates the DownloadCTe command for the DownloadCTe key.
 */
namespace renlatra.Command
{
  internal class DownloadCTeFactory : BaseCommandFactory
  {
    public override BaseCommand Create()
    {
      return new DownloadCTe();
    }

    public override string[] GetCommandKeys()
    {
      return new string[] { "DownloadCTe" };
    }
  }
}

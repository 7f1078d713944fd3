/*
 * Requests a batch of distributed documents by sending the required -nsu as ultNSU. The two
 * classes differ only in the base they inherit, and so in which service, NF-e or CT-e, receives
 * the request.
 */
namespace renlatra.Command
{
  internal class DownloadLoteDFe : DistribuicaoDFe
  {
    private CommandParam NSU;

    protected override void Prepare(CommandLineArgs args)
    {
      base.Prepare(args);

      // -nsu is required here, so Prepare throws without it.
      NSU = new CommandParam(args, "nsu", 1, 1, true);
    }

    protected override string XmlTipoConsulta()
    {
      // The NSU is padded to 15 digits, so 7 becomes 000000000000007, and it is sent as ultNSU
      // inside distNSU.
      string NSUZero = NSU.Values[0].PadLeft(15, '0');
      return "<distNSU>"
        + "<ultNSU>" + NSUZero + "</ultNSU>"
        + "</distNSU>";
    }
  }

  internal class DownloadLoteCTe : DistribuicaoCTe
  {
    private CommandParam NSU;

    protected override void Prepare(CommandLineArgs args)
    {
      base.Prepare(args);

      NSU = new CommandParam(args, "nsu", 1, 1, true);
    }

    protected override string XmlTipoConsulta()
    {
      // This is the same padding and distNSU fragment as in DownloadLoteDFe, but it is sent
      // through the CT-e service.
      string NSUZero = NSU.Values[0].PadLeft(15, '0');
      return "<distNSU>"
        + "<ultNSU>" + NSUZero + "</ultNSU>"
        + "</distNSU>";
    }
  }
}

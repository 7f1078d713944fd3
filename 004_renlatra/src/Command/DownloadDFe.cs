/*
 * Fetches one NF-e document, by access key or by a single NSU, through the NF-e distribution
 * service set up in DistribuicaoDFe.
 */
using System;

namespace renlatra.Command
{
  internal class DownloadDFe : DistribuicaoDFe
  {
    private CommandParam ChaveAcesso;
    private CommandParam NSU;

    protected override void Prepare(CommandLineArgs args)
    {
      base.Prepare(args);

      // Neither option is required by itself, but at least one must be given; -chave and -chnfe
      // are aliases.
      ChaveAcesso = new CommandParam(args, new string[] { "chave", "chnfe" }, 1, 1);
      NSU = new CommandParam(args, "nsu", 1, 1);

      if (!ChaveAcesso.Exists && !NSU.Exists)
        throw new Exception("Obrigatório informar parâmetros -chNFe ou -NSU.");
    }

    protected override string XmlTipoConsulta()
    {
      // The key takes precedence when both are present.
      if (ChaveAcesso.Exists)
        return "<consChNFe>"
          + "<chNFe>" + ChaveAcesso.Values[0] + "</chNFe>"
          + "</consChNFe>";
      else
      {
        // The NSU is padded to 15 digits with leading zeros, so 42 becomes 000000000000042.
        string NSUZero = NSU.Values[0].PadLeft(15, '0');
        return "<consNSU>"
          + "<NSU>" + NSUZero + "</NSU>"
          + "</consNSU>";
      }
    }
  }
}

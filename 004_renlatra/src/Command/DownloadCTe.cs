/*
 * Fetches one CT-e, either by access key or by a single NSU, through the CT-e distribution
 * service.
 */
using System;

namespace renlatra.Command
{
  internal class DownloadCTe : DistribuicaoCTe
  {
    private CommandParam ChaveAcesso;
    private CommandParam NSU;

    protected override void Prepare(CommandLineArgs args)
    {
      base.Prepare(args);

      // Key and NSU are each optional, but Prepare needs at least one of them; the key accepts
      // -chave or -chnfe.
      ChaveAcesso = new CommandParam(args, new string[] { "chave", "chnfe" }, 1, 1);
      NSU = new CommandParam(args, "nsu", 1, 1);

      if (!ChaveAcesso.Exists && !NSU.Exists)
        throw new Exception("Obrigatório informar parâmetros -chNFe ou -NSU.");
    }

    /// <summary>
    /// Sends the key as chCTe under the CT-e request; the key or NSU choice mirrors DownloadDFe.
    /// </summary>
    protected override string XmlTipoConsulta()
    {
      // When both are given, the key is used and the NSU is ignored.
      if (ChaveAcesso.Exists)
        return "<consChCTe>"
          + "<chCTe>" + ChaveAcesso.Values[0] + "</chCTe>"
          + "</consChCTe>";
      else
      {
        // The NSU is left-padded with zeros to 15 digits, so 123 becomes 000000000000123.
        string NSUZero = NSU.Values[0].PadLeft(15, '0');
        return "<consNSU>"
          + "<NSU>" + NSUZero + "</NSU>"
          + "</consNSU>";
      }
    }
  }
}

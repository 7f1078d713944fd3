using System;
using Sefaz.WebServices;

// Asks the SEFAZ that ./Sefaz.xml names (run it from 007_SefazWebServices) for its service status
// and for a taxpayer's registry by CNPJ (first argument).
class Program
{
    static void Main(string[] args)
    {
        StatusServico status = new ConsultaStatusServico().EnviaConsulta();
        Console.WriteLine("Status do serviço: " + status.cStat + " - " + status.xMotivo);

        ConsultaCadastroContribuinte consulta = new ConsultaCadastroContribuinte();
        consulta.Cnpj = args.Length > 0 ? args[0] : "12345678000195";
        ConsultaCadastroContribuinteResposta resposta = consulta.EnviaConsulta();
        Console.WriteLine("Cadastro: " + resposta.cStat + " - " + resposta.xMotivo);
        if (resposta.Cadastro != null)
            Console.WriteLine(resposta.Cadastro.RazaoSocial + " IE " + resposta.Cadastro.InscricaoEstadual + " " + resposta.Cadastro.Municipio + "/" + resposta.Cadastro.Uf);
    }
}

// Short example of 005_nfec: calls nfecsharp's operations by name with their arguments and prints the result.
// Settings: 005_nfec/setup-registry.sh. Run (from 005_nfec/example/bin/Debug/net48):
//   MONO_IOMAP=all LANG=pt_BR.UTF-8 xvfb-run -a mono nfec.Example.exe [-chave <ChaveRegistro>] <Operation> [args...]
//   e.g. GeraNFe <nNF> <cNF> <assinar: true|false>   (sample NF-e data below, emitter CNPJ from the settings)
//        ChaveAcessoNFe 43 2026-12-13 12345678000195 55 1 1 1 12345678
//        AssinarArquivoXML <file> infNFe | ValidarArquivoXML <file> nfe_v2.00.xsd | NfeStatusServico
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using nfec;

static class Program
{
    /// <summary>
    /// Returns 1 when no operation is named or none matches, and 0 once an operation has run,
    /// whatever it returned; exceptions from the operation propagate out of Main.
    /// </summary>
    static int Main(string[] args)
    {
        // Registry key passed to the nfecsharp constructor; "-chave loja2 NfeStatusServico" sets
        // it to loja2 and leaves args as ["NfeStatusServico"], so args[0] is the operation below.
        string chave = "nfe";
        if (args.Length >= 2 && args[0] == "-chave")
        {
            chave = args[1];
            args = args.Skip(2).ToArray();
        }

        // DeclaredOnly drops members inherited from object, and the IsSpecialName filter drops
        // property accessors, leaving only the callable operations.
        MethodInfo[] operacoes = typeof(nfecsharp).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
            .Where(m => !m.IsSpecialName).ToArray();
        if (args.Length == 0)
        {
            Console.WriteLine("uso: nfec.Example.exe [-chave <ChaveRegistro>] <operação> [argumentos]");
            foreach (MethodInfo m in operacoes)
                Console.WriteLine("  " + m.Name + " " + string.Join(" ", m.GetParameters().Select(p => "<" + p.Name + ">")));
            return 1;
        }

        nfecsharp nfe = new nfecsharp(chave);
        string[] argumentos = args.Skip(1).ToArray();
        object resultado;

        // GeraNFe takes arrays, which cannot be built from command-line text, so it gets sample
        // data instead of going through the reflective path.
        if (args[0] == "GeraNFe")
            resultado = GeraNFe(nfe, argumentos);
        else
        {
            // Overloads are told apart only by argument count; when two share both name and count,
            // the first one reflection returns is used.
            MethodInfo metodo = operacoes.FirstOrDefault(m => m.Name == args[0] && m.GetParameters().Length == argumentos.Length);
            if (metodo == null)
            {
                Console.WriteLine("operação desconhecida ou número de argumentos errado: " + args[0]);
                return 1;
            }
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] valores = new object[parametros.Length];
            for (int i = 0; i < parametros.Length; i++)
                valores[i] = Convert.ChangeType(argumentos[i], parametros[i].ParameterType, CultureInfo.InvariantCulture);
            // Exceptions thrown inside the operation arrive wrapped in TargetInvocationException.
            resultado = metodo.Invoke(nfe, valores);
            if (metodo.ReturnType == typeof(void))
                resultado = "(concluído)";
        }

        // A list of nfeErro prints its fields run together with no separator or newline; any other
        // result prints through ToString.
        if (resultado is List<nfeErro> erros)
            foreach (nfeErro erro in erros)
                Console.Write(erro.Erro + erro.Posicao + erro.Linha);
        else
            Console.WriteLine(resultado == null ? "(null)" : resultado.ToString());
        return 0;
    }

    // Sample NF-e (one item, ICMS 00, PIS/COFINS 01): GeraNFe <nNF> <cNF> <assinar>.
    static string GeraNFe(nfecsharp nfe, string[] a)
    {
        // Missing arguments fall back to nNF "1", cNF "12345678" and no signing; a third argument
        // other than true or false makes bool.Parse throw FormatException.
        string nNF = a.Length > 0 ? a[0] : "1";
        string cNF = a.Length > 1 ? a[1] : "12345678";
        bool assinar = a.Length > 2 && bool.Parse(a[2]);
        // Both dates come from the local clock in yyyy-MM-dd form.
        string hoje = DateTime.Now.ToString("yyyy-MM-dd");

        // Positions not assigned below stay empty strings rather than null.
        string[] ide = Vazio(17);
        ide[1] = cNF; ide[2] = "VENDA DE MERCADORIA"; ide[3] = "0"; ide[4] = "55"; ide[5] = "1"; ide[6] = nNF;
        ide[7] = hoje; ide[8] = hoje; ide[9] = "1"; ide[10] = "4314902"; ide[11] = "1"; ide[12] = "1"; ide[14] = "10:00:00";

        string[] emit = Vazio(15);
        emit[0] = "EMPRESA TESTE LTDA"; emit[1] = "EMPRESA TESTE"; emit[2] = "RUA DOS ANDRADAS"; emit[3] = "100";
        emit[5] = "CENTRO"; emit[6] = "4314902"; emit[7] = "PORTO ALEGRE"; emit[8] = "90020-000"; emit[9] = "(51) 3333-4444";
        emit[10] = "0960000001"; emit[14] = "3";

        string[] dest = Vazio(21);
        dest[0] = "11.222.333/0001-81"; dest[1] = "CLIENTE TESTE SA"; dest[2] = "AVENIDA PAULISTA"; dest[3] = "1000";
        dest[5] = "BELA VISTA"; dest[6] = "3550308"; dest[7] = "SAO PAULO"; dest[8] = "SP"; dest[9] = "01310-100";
        dest[10] = "1058"; dest[11] = "BRASIL"; dest[12] = "(11) 3000-0000"; dest[13] = "ISENTO"; dest[20] = "cliente@teste.com.br";

        // One row per item with 82 columns; a new string array holds nulls, so the loop blanks
        // every column before the assigned ones are filled.
        string[,] detProd = new string[1, 82];
        for (int i = 0; i < 82; i++) detProd[0, i] = "";
        detProd[0, 0] = "P001"; detProd[0, 2] = "PRODUTO DE TESTE"; detProd[0, 3] = "84713012"; detProd[0, 5] = "6102";
        detProd[0, 6] = "UN"; detProd[0, 7] = "2.0000"; detProd[0, 8] = "50.00"; detProd[0, 9] = "100.00";
        detProd[0, 11] = "UN"; detProd[0, 12] = "2"; detProd[0, 13] = "50.00";
        detProd[0, 14] = "0"; detProd[0, 15] = "0"; detProd[0, 16] = "0";
        detProd[0, 17] = "0"; detProd[0, 18] = "00"; detProd[0, 19] = "3"; detProd[0, 20] = "100.00"; detProd[0, 21] = "12.00"; detProd[0, 22] = "12.00";
        detProd[0, 31] = "01"; detProd[0, 32] = "100.00"; detProd[0, 33] = "1.65"; detProd[0, 34] = "1.65";
        detProd[0, 35] = "01"; detProd[0, 36] = "100.00"; detProd[0, 37] = "7.60"; detProd[0, 38] = "7.60";
        detProd[0, 76] = "1";

        string[] total = Vazio(19);
        total[0] = "100.00"; total[1] = "12.00"; total[2] = "0"; total[3] = "0"; total[4] = "100.00"; total[5] = "0"; total[6] = "0";
        total[7] = "0"; total[8] = "0"; total[9] = "0"; total[10] = "1.65"; total[11] = "7.60"; total[12] = "0"; total[13] = "100.00";

        string[] transp = Vazio(15);
        transp[0] = "0";
        string[] cobr = Vazio(6);
        string[] infAdic = Vazio(2);
        infAdic[1] = "NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO";

        // The sample arrays and the signing flag go to nfecsharp in a single call.
        return nfe.GeraNFe(ide, emit, dest, detProd, total, transp, cobr, infAdic, assinar);
    }

    /// <summary>
    /// Vazio(3) gives {"", "", ""}.
    /// </summary>
    static string[] Vazio(int n)
    {
        return Enumerable.Repeat("", n).ToArray();
    }
}

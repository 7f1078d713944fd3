// Stands in for: the ERP that feeds 001_BrateNia. For one invoice issued today it writes what the ERP wrote: the
// pending row (CodigoSituacao 0) in ProcessamentoNFe and the rows beside it (Identificacao, Emitente, Destinatario,
// Produto, Total, Transporte, Cobranca, Observacao), and the NF-e file NFe<key>.xml in the company's folder through
// 005_nfec's nfecsharp.GeraNFe (registry key = Parametro.ChaveDeRegistro; see 005_nfec/setup-registry.sh).
// The customer, carrier and items are the ERP's own data: fixed here; the key's numeric code (cNF) is random. "-invalida" writes indPag=9, which the
// NF-e schema refuses (validation error); "-denegada" sells to a customer the SEFAZ holds as not active (use denied).
// Usage: ErpNfe.exe <company> <invoice> [items] [-invalida] [-denegada] [MySQL connection string]
using System;
using System.Linq;
using MySqlConnector;
using nfec;

namespace ErpNfe
{
    public static class Program
    {
        public const string DefaultConnection = "Server=127.0.0.1;Database=bratenia;User ID=enterprise;Password=enterprise";

        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("uso: ErpNfe.exe <empresa> <nota fiscal> [itens] [-invalida] [-denegada] [conexao MySQL]");
                return 2;
            }
            bool invalida = args.Contains("-invalida");
            bool denegada = args.Contains("-denegada");
            string[] resto = args.Skip(2).Where(a => a != "-invalida" && a != "-denegada").ToArray();
            int itens = resto.Length > 0 && int.TryParse(resto[0], out int n) ? n : 1;
            string conexao = resto.FirstOrDefault(a => a.Contains("=")) ?? DefaultConnection;
            Console.WriteLine(Gera(conexao, int.Parse(args[0]), int.Parse(args[1]), itens, invalida, denegada));
            return 0;
        }

        /// <summary>Writes the invoice's rows and XML file; returns the access key (44 digits).</summary>
        public static string Gera(string conexao, int empresa, int notaFiscal, int itens = 1, bool invalida = false, bool denegada = false)
        {
            DateTime hoje = DateTime.Today;
            using (var c = new MySqlConnection(conexao))
            {
                c.Open();
                string chaveRegistro = (string)Comando(c, "SELECT ChaveDeRegistro FROM Parametro WHERE Empresa=@e", empresa).ExecuteScalar();
                string fantasia = (string)Comando(c, "SELECT Fantasia FROM Empresa WHERE Empresa=@e", empresa).ExecuteScalar();

                string chave = Xml(new nfecsharp(chaveRegistro), notaFiscal, itens, invalida, denegada).Substring(3);

                Comando(c, "INSERT INTO ProcessamentoNFe (Empresa, NotaFiscal, Emissao, CodigoSituacao, ChaveAcessoNFe, NumeroLoteEnvio, DataHoraGeracao)" +
                    " VALUES (@e, @n, @d, 0, @k, @n, @g)", empresa, notaFiscal, hoje, chave, DateTime.Now).ExecuteNonQuery();
                foreach (string tabela in new[] { "Identificacao", "Produto", "Total", "Cobranca", "Observacao" })
                    Comando(c, "INSERT INTO " + tabela + " (Empresa, NotaFiscal, Emissao) VALUES (@e, @n, @d)", empresa, notaFiscal, hoje).ExecuteNonQuery();
                Comando(c, "INSERT INTO Emitente (Empresa, NotaFiscal, Emissao, NomeFantasia) VALUES (@e, @n, @d, @k)", empresa, notaFiscal, hoje, fantasia).ExecuteNonQuery();
                Comando(c, "INSERT INTO Destinatario (Empresa, NotaFiscal, Emissao, CodigoCliente, RazaoSocial, NomeMunicipio, Email)" +
                    " VALUES (@e, @n, @d, 1, 'CLIENTE TESTE SA', 'SAO PAULO', 'cliente@teste.com.br')", empresa, notaFiscal, hoje).ExecuteNonQuery();
                Comando(c, "INSERT INTO Transporte (Empresa, NotaFiscal, Emissao, RazaoSocial, Email)" +
                    " VALUES (@e, @n, @d, 'TRANSPORTES TESTE LTDA', 'transporte@teste.com.br')", empresa, notaFiscal, hoje).ExecuteNonQuery();
                return chave;
            }
        }

        static MySqlCommand Comando(MySqlConnection c, string sql, int empresa, int notaFiscal = 0, DateTime? emissao = null, string k = null, DateTime? g = null)
        {
            var cmd = new MySqlCommand(sql, c);
            cmd.Parameters.AddWithValue("@e", empresa);
            cmd.Parameters.AddWithValue("@n", notaFiscal);
            cmd.Parameters.AddWithValue("@d", emissao);
            cmd.Parameters.AddWithValue("@k", k);
            cmd.Parameters.AddWithValue("@g", g);
            return cmd;
        }

        // The NF-e as the ERP hands it to GeraNFe: one sale to a customer in SP, 'itens' products, ICMS 00, PIS/COFINS 01.
        static string Xml(nfecsharp nfe, int notaFiscal, int itens, bool invalida, bool denegada)
        {
            string hoje = DateTime.Today.ToString("yyyy-MM-dd");
            string[] ide = Vazio(17);
            ide[1] = new Random().Next(10000000, 99999999).ToString(); ide[2] = "VENDA DE MERCADORIA"; ide[3] = invalida ? "9" : "0"; ide[4] = "55";
            ide[5] = "1"; ide[6] = notaFiscal.ToString(); ide[7] = hoje; ide[8] = hoje; ide[9] = "1"; ide[10] = "4314902";
            ide[11] = "1"; ide[12] = "1"; ide[14] = "10:00:00";

            string[] emit = Vazio(15);
            emit[0] = "EMPRESA TESTE LTDA"; emit[1] = "EMPRESA TESTE"; emit[2] = "RUA DOS ANDRADAS"; emit[3] = "100";
            emit[5] = "CENTRO"; emit[6] = "4314902"; emit[7] = "PORTO ALEGRE"; emit[8] = "90020-000"; emit[9] = "(51) 3333-4444";
            emit[10] = "0960000001"; emit[14] = "3";

            string[] dest = Vazio(21);
            dest[0] = denegada ? "11.444.777/0001-61" : "11.222.333/0001-81"; dest[1] = "CLIENTE TESTE SA"; dest[2] = "AVENIDA PAULISTA"; dest[3] = "1000";
            dest[5] = "BELA VISTA"; dest[6] = "3550308"; dest[7] = "SAO PAULO"; dest[8] = "SP"; dest[9] = "01310-100";
            dest[10] = "1058"; dest[11] = "BRASIL"; dest[12] = "(11) 3000-0000"; dest[13] = "ISENTO"; dest[20] = "cliente@teste.com.br";

            string[,] det = new string[itens, 82];
            for (int i = 0; i < itens; i++)
            {
                for (int j = 0; j < 82; j++) det[i, j] = "";
                det[i, 0] = "P" + (i + 1).ToString("000"); det[i, 2] = "PRODUTO DE TESTE " + (i + 1); det[i, 3] = "84713012"; det[i, 5] = "6102";
                det[i, 6] = "UN"; det[i, 7] = "2.0000"; det[i, 8] = "50.00"; det[i, 9] = "100.00";
                det[i, 11] = "UN"; det[i, 12] = "2"; det[i, 13] = "50.00"; det[i, 14] = "0"; det[i, 15] = "0"; det[i, 16] = "0";
                det[i, 17] = "0"; det[i, 18] = "00"; det[i, 19] = "3"; det[i, 20] = "100.00"; det[i, 21] = "12.00"; det[i, 22] = "12.00";
                det[i, 31] = "01"; det[i, 32] = "100.00"; det[i, 33] = "1.65"; det[i, 34] = "1.65";
                det[i, 35] = "01"; det[i, 36] = "100.00"; det[i, 37] = "7.60"; det[i, 38] = "7.60";
                det[i, 76] = "1";
            }

            string v = (100 * itens).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            Func<double, string> f = x => (x * itens).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            string[] total = Vazio(19);
            total[0] = v; total[1] = f(12); total[2] = "0"; total[3] = "0"; total[4] = v; total[5] = "0"; total[6] = "0";
            total[7] = "0"; total[8] = "0"; total[9] = "0"; total[10] = f(1.65); total[11] = f(7.6); total[12] = "0"; total[13] = v;

            string[] transp = Vazio(15);
            transp[0] = "0";
            string[] cobr = Vazio(6);
            string[] infAdic = Vazio(2);
            infAdic[1] = "NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO";
            return nfe.GeraNFe(ide, emit, dest, det, total, transp, cobr, infAdic, false);
        }

        static string[] Vazio(int n)
        {
            return Enumerable.Repeat("", n).ToArray();
        }
    }
}

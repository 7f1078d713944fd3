// Stands in for: the ERP that feeds 002_GalveTix. For one invoice it writes what the ERP wrote: the
// pending ProcessamentoNFSe and Prestador rows (when absent; the provider copied from the company's
// latest invoice) and the RPS batch file <Parametro.DiretorioXmlGerado>nfse-<LoteRps>.xml
// (ABRASF 2.01 EnviarLoteRpsSincronoEnvio, unsigned: 002 signs it). The service lines, values and
// customer are the ERP's own data, not in 002's tables: fixed here.
// Usage: ErpNfse.exe <company> <invoice> <emission yyyy-MM-dd> [MySQL connection string]
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using MySqlConnector;

namespace ErpNfse
{
    public static class Program
    {
        public const string DefaultConnection = "Server=127.0.0.1;Database=galvetix;User ID=enterprise;Password=enterprise";
        static readonly XNamespace A = "http://www.abrasf.org.br/nfse.xsd";

        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("uso: ErpNfse.exe <empresa> <nota fiscal> <emissao yyyy-MM-dd> [conexao MySQL]");
                return 2;
            }
            string file = Write(args.Length > 3 ? args[3] : DefaultConnection, long.Parse(args[0]), long.Parse(args[1]),
                DateTime.ParseExact(args[2], "yyyy-MM-dd", CultureInfo.InvariantCulture));
            Console.WriteLine(file);
            return 0;
        }

        /// <summary>Writes the pending rows (if absent) and the RPS batch file; returns the file's path.</summary>
        public static string Write(string connectionString, long empresa, long notaFiscal, DateTime emissao)
        {
            using (MySqlConnection db = new MySqlConnection(connectionString))
            {
                db.Open();
                Exec(db, "INSERT IGNORE INTO ProcessamentoNFSe (Empresa, NotaFiscal, Emissao, LoteRps, Situacao, ResultadoSituacaoLoteRps) VALUES (@e, @n, @d, @l, 0, 0)",
                    empresa, notaFiscal, emissao, emissao.Year.ToString("0000") + notaFiscal.ToString("000000000000"));
                Exec(db, "INSERT IGNORE INTO Prestador SELECT Empresa, @n, @d, Cnpj, RazaoSocial, InscricaoMunicipal, CodigoMunicipio FROM Prestador " +
                    "WHERE Empresa=@e ORDER BY Emissao DESC, NotaFiscal DESC LIMIT 1", empresa, notaFiscal, emissao, null);

                MySqlCommand cmd = Command(db, "SELECT PRO.LoteRps, PRE.Cnpj, PRE.InscricaoMunicipal, PRE.CodigoMunicipio, PAR.DiretorioXmlGerado " +
                    "FROM ProcessamentoNFSe PRO JOIN Prestador PRE ON PRE.Empresa=PRO.Empresa AND PRE.NotaFiscal=PRO.NotaFiscal AND PRE.Emissao=PRO.Emissao " +
                    "JOIN Parametro PAR ON PAR.Empresa=PRO.Empresa WHERE PRO.Empresa=@e AND PRO.NotaFiscal=@n AND PRO.Emissao=@d", empresa, notaFiscal, emissao, null);
                using (MySqlDataReader r = cmd.ExecuteReader())
                {
                    if (!r.Read())
                        throw new InvalidOperationException("Nota fiscal " + notaFiscal + " de " + emissao.ToString("yyyy-MM-dd") + " sem prestador na empresa " + empresa + ".");
                    string lote = r.GetString(0), cnpj = r.GetString(1), im = r.GetString(2), municipio = r.GetString(3);
                    string file = r.GetString(4) + "nfse-" + lote + ".xml";
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    Rps(lote, cnpj, im, municipio, notaFiscal, emissao).Save(file);
                    return file;
                }
            }
        }

        static XDocument Rps(string lote, string cnpj, string im, string municipio, long notaFiscal, DateTime emissao)
        {
            string data = emissao.ToString("yyyy-MM-dd");
            return new XDocument(new XDeclaration("1.0", "utf-8", null),
                new XElement(A + "EnviarLoteRpsSincronoEnvio",
                    new XElement(A + "LoteRps", new XAttribute("Id", "lote" + lote), new XAttribute("versao", "20.01"),
                        new XElement(A + "NumeroLote", lote),
                        new XElement(A + "CpfCnpj", new XElement(A + "Cnpj", cnpj)),
                        new XElement(A + "InscricaoMunicipal", im),
                        new XElement(A + "QuantidadeRps", 1),
                        new XElement(A + "ListaRps", new XElement(A + "Rps",
                            new XElement(A + "InfDeclaracaoPrestacaoServico", new XAttribute("Id", "rps" + notaFiscal),
                                new XElement(A + "Rps",
                                    new XElement(A + "IdentificacaoRps", new XElement(A + "Numero", notaFiscal), new XElement(A + "Serie", "1"), new XElement(A + "Tipo", 1)),
                                    new XElement(A + "DataEmissao", data),
                                    new XElement(A + "Status", 1)),
                                new XElement(A + "Competencia", data),
                                new XElement(A + "Servico",
                                    new XElement(A + "Valores", new XElement(A + "ValorServicos", "100.00"), new XElement(A + "ValorIss", "5.00"), new XElement(A + "Aliquota", "5.00")),
                                    new XElement(A + "IssRetido", 2),
                                    new XElement(A + "ItemListaServico", "01.07"),
                                    new XElement(A + "Discriminacao", "Suporte técnico em informática"),
                                    new XElement(A + "CodigoMunicipio", municipio),
                                    new XElement(A + "ExigibilidadeISS", 1)),
                                new XElement(A + "Prestador", new XElement(A + "CpfCnpj", new XElement(A + "Cnpj", cnpj)), new XElement(A + "InscricaoMunicipal", im)),
                                new XElement(A + "Tomador",
                                    new XElement(A + "IdentificacaoTomador", new XElement(A + "CpfCnpj", new XElement(A + "Cnpj", "11222333000181"))),
                                    new XElement(A + "RazaoSocial", "CLIENTE EXEMPLO LTDA")),
                                new XElement(A + "OptanteSimplesNacional", 2),
                                new XElement(A + "IncentivoFiscal", 2)))))));
        }

        static MySqlCommand Command(MySqlConnection db, string sql, long empresa, long notaFiscal, DateTime emissao, string lote)
        {
            MySqlCommand cmd = new MySqlCommand(sql, db);
            cmd.Parameters.AddWithValue("@e", empresa);
            cmd.Parameters.AddWithValue("@n", notaFiscal);
            cmd.Parameters.AddWithValue("@d", emissao.Date);
            cmd.Parameters.AddWithValue("@l", lote);
            return cmd;
        }

        static void Exec(MySqlConnection db, string sql, long empresa, long notaFiscal, DateTime emissao, string lote)
        {
            Command(db, sql, empresa, notaFiscal, emissao, lote).ExecuteNonQuery();
        }
    }
}

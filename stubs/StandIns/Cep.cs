// Stands in for: the ViaCEP postal-code lookup (GET /ws/<8 digits>/xml/ or /json/), answered from
// data/ceps.txt (tab-separated: cep, logradouro, complemento, bairro, localidade, uf, ibge, gia, ddd, siafi).
// Unknown CEP: the service's reply with erro=true; malformed CEP: HTTP 400.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace StandIns
{
    static class Cep
    {
        static readonly string[] Fields = { "cep", "logradouro", "complemento", "bairro", "localidade", "uf", "ibge", "gia", "ddd", "siafi" };

        public static void Handle(HttpListenerContext ctx)
        {
            Match m = Regex.Match(ctx.Request.Url.AbsolutePath, @"/ws/([^/]*)/(xml|json)/?$");
            // Only a bare eight-digit CEP in xml or json is served here; ViaCEP's address search
            // (/ws/UF/city/street/json/), which answers with a list, gets this 400 instead.
            if (!m.Success || !Regex.IsMatch(m.Groups[1].Value, @"^\d{8}$"))
            {
                Program.Send(ctx, 400, "text/html; charset=utf-8", "<h3>Http 400</h3><p>Verifique a sua URL (Bad Request)</p>");
                return;
            }
            string cep = m.Groups[1].Value;
            string[] row = File.ReadAllLines(Path.Combine(Program.DataDir, "ceps.txt"))
                .Select(l => l.Split('\t')).FirstOrDefault(r => r.Length >= Fields.Length && r[0].Replace("-", "") == cep);
            if (m.Groups[2].Value == "xml")
            {
                XElement x = row == null ? new XElement("xmlcep", new XElement("erro", "true"))
                    : new XElement("xmlcep", Fields.Select((f, i) => new XElement(f, row[i])));
                Program.Send(ctx, 200, "application/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + x);
            }
            else
            {
                string json = row == null ? "{\n  \"erro\": \"true\"\n}"
                    : "{\n" + string.Join(",\n", Fields.Select((f, i) => "  \"" + f + "\": \"" + row[i].Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")) + "\n}";
                Program.Send(ctx, 200, "application/json; charset=utf-8", json);
            }
        }
    }
}

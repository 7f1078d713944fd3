// Stands in for: the SEFAZ web services for NF-e/NFC-e (2.00, 3.10, 4.00 layouts), CT-e and MDF-e:
// status, batch authorisation and batch result, protocol/situation query, events (cancel 110111,
// CC-e 110110, MDF-e closing 110112, recipient manifestation 2102x0), number voiding, v2 cancellation,
// taxpayer registry (data/taxpayers.xml), DF-e distribution (NF-e, CT-e) and NF-e download.
// Answers from the request: checks signatures and access keys, keeps what it authorised (in memory),
// numbers receipts, protocols and NSUs, rejects with the SEFAZ status codes.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace StandIns
{
    class Family
    {
        public string Ns, Doc, Inf, Ch, Noun, A; // A: "a"/"o" (a NF-e, o CT-e)
        public string Prot { get { return "prot" + Doc; } }
        public string Proc { get { return Doc.ToLower() + "Proc"; } }
    }

    class Doc
    {
        public Family F;
        public string Key, NProt, NRec, Dh, ProcXml;
        public int Status = 100; // 100 authorised, 101 cancelled, 132 closed (MDF-e), 302 denied
        public HashSet<string> Parties = new HashSet<string>();
        public HashSet<string> EventIds = new HashSet<string>();
        public List<string> Events = new List<string>();
    }

    class Lot { public Family F; public string NRec, CUF, Dh, Versao; public List<XElement> Prots; }

    class NsuEntry { public long Nsu; public string Ns, Key, Schema, Xml; public HashSet<string> Parties; }

    static class Sefaz
    {
        public static readonly Family NFe = new Family { Ns = "http://www.portalfiscal.inf.br/nfe", Doc = "NFe", Inf = "infNFe", Ch = "chNFe", Noun = "NF-e", A = "a" };
        public static readonly Family CTe = new Family { Ns = "http://www.portalfiscal.inf.br/cte", Doc = "CTe", Inf = "infCte", Ch = "chCTe", Noun = "CT-e", A = "o" };
        public static readonly Family MDFe = new Family { Ns = "http://www.portalfiscal.inf.br/mdfe", Doc = "MDFe", Inf = "infMDFe", Ch = "chMDFe", Noun = "MDF-e", A = "o" };
        const string VerAplic = "StandIns_1.0";
        static readonly Dictionary<string, Doc> Docs = new Dictionary<string, Doc>();
        static readonly Dictionary<string, Lot> Lots = new Dictionary<string, Lot>();
        static readonly List<NsuEntry> Nsus = new List<NsuEntry>();
        static readonly List<string[]> Voided = new List<string[]>(); // cnpj, mod, serie, yy, ini, fin
        // Numbered on from the clock, so a restarted stand-in never gives a receipt or protocol number again.
        static long seqRec = (long)(DateTime.UtcNow - new DateTime(2020, 1, 1)).TotalSeconds * 1000;
        static long seqProt = (long)(DateTime.UtcNow - new DateTime(DateTime.UtcNow.Year, 1, 1)).TotalSeconds * 100;
        static readonly Dictionary<string, string> EventNames = new Dictionary<string, string> {
            { "110110", "Carta de Correção" }, { "110111", "Cancelamento" }, { "110112", "Encerramento" },
            { "210200", "Confirmação da Operação" }, { "210210", "Ciência da Operação" },
            { "210220", "Desconhecimento da Operação" }, { "210240", "Operação não Realizada" } };
        const string Ufs = "RO11AC12AM13RR14PA15AP16TO17MA21PI22CE23RN24PB25PE26AL27SE28BA29MG31ES32RJ33SP35PR41SC42RS43MS50MT51GO52DF53";

        static string Now { get { return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"); } }

        public static XElement Handle(XmlElement p)
        {
            Family f = p.NamespaceURI == CTe.Ns ? CTe : p.NamespaceURI == MDFe.Ns ? MDFe : NFe;
            switch (p.LocalName)
            {
                case "consStatServ": case "consStatServCte": case "consStatServMDFe": return Status(f, p);
                case "enviNFe": case "enviCTe": case "enviMDFe": return Authorise(f, p);
                case "consReciNFe": case "consReciCTe": case "consReciMDFe": return BatchResult(f, p);
                case "consSitNFe": case "consSitCTe": case "consSitMDFe": return Situation(f, p);
                case "envEvento": return EventBatch(f, p);
                case "eventoCTe": case "eventoMDFe": return Event(f, p);
                case "inutNFe": return Void(f, p);
                case "cancNFe": return Cancel(f, p);
                case "ConsCad": return Registry(f, p);
                case "distDFeInt": return Distribution(f, p);
                case "downloadNFe": return Download(f, p);
            }
            throw new Exception("Serviço não atendido pelo stand-in: " + p.LocalName);
        }

        // ---- helpers -------------------------------------------------------------------------
        static XElement R(Family f, XmlElement p, string name, params object[] content)
        {
            return new XElement((XNamespace)f.Ns + name, new XAttribute("versao", p.GetAttribute("versao")), content);
        }

        static XElement E(Family f, string name, object value)
        {
            return value == null ? null : new XElement((XNamespace)f.Ns + name, value);
        }

        static string Direct(XmlElement p, string name)
        {
            XmlElement e = Xml.Child(p, name);
            return e == null ? null : e.InnerText;
        }

        static string NewProt(string cUF)
        {
            return "1" + (cUF ?? "43").PadLeft(2, '0') + DateTime.Now.ToString("yy") + (++seqProt).ToString("D10");
        }

        static string UfCode(string uf)
        {
            int i = uf == null ? -1 : Ufs.IndexOf(uf.ToUpper());
            return i < 0 || i % 4 != 0 ? null : Ufs.Substring(i + 2, 2);
        }

        /// <summary>Mod-11 check digit, weights 2..maxWeight from the right (cycling).</summary>
        static int Dv(string digits, int maxWeight)
        {
            int sum = 0, w = 2;
            for (int i = digits.Length - 1; i >= 0; i--) { sum += (digits[i] - '0') * w; w = w == maxWeight ? 2 : w + 1; }
            int r = sum % 11;
            return r < 2 ? 0 : 11 - r;
        }

        static bool Digits(string s, int len) { return s != null && s.Length == len && s.All(char.IsDigit); }
        static bool KeyOk(string k) { return Digits(k, 44) && Dv(k.Substring(0, 43), 9) == k[43] - '0'; }
        public static bool CnpjOk(string c) { return Digits(c, 14) && Dv(c.Substring(0, 12), 9) == c[12] - '0' && Dv(c.Substring(0, 13), 9) == c[13] - '0'; }
        static bool CpfOk(string c) { return Digits(c, 11) && Dv(c.Substring(0, 9), 11) == c[9] - '0' && Dv(c.Substring(0, 10), 11) == c[10] - '0'; }

        static void AddNsu(Family f, string key, string schema, XElement xml, IEnumerable<string> parties)
        {
            Nsus.Add(new NsuEntry { Nsu = Nsus.Count + 1, Ns = f.Ns, Key = key, Schema = schema, Xml = xml.ToString(SaveOptions.DisableFormatting), Parties = new HashSet<string>(parties) });
        }

        /// <summary>CNPJ/CPF of the emitter and of every party named in the document.</summary>
        static HashSet<string> PartiesOf(XmlElement inf)
        {
            HashSet<string> set = new HashSet<string>();
            string[] roles = { "emit", "dest", "rem", "exped", "receb", "toma", "toma3", "toma4", "autXML" };
            foreach (XmlElement e in inf.SelectNodes(".//*[local-name()='CNPJ' or local-name()='CPF']"))
                if (roles.Contains(((XmlElement)e.ParentNode).LocalName) || ((XmlElement)e.ParentNode).LocalName.StartsWith("toma")) set.Add(e.InnerText);
            return set;
        }

        // ---- status --------------------------------------------------------------------------
        static XElement Status(Family f, XmlElement p)
        {
            string cUF = Xml.T(p, "cUF") ?? "43";
            // Always 107 with tMed 1 here, whatever the state; a real SEFAZ also answers 108 or
            // 109 when the service is stopped, which this never gives.
            return R(f, p, "ret" + char.ToUpper(p.LocalName[0]) + p.LocalName.Substring(1), E(f, "tpAmb", Xml.T(p, "tpAmb")), E(f, "verAplic", VerAplic),
                E(f, "cStat", 107), E(f, "xMotivo", "Serviço em Operação"), E(f, "cUF", cUF), E(f, "dhRecbto", Now), E(f, "tMed", 1));
        }

        // ---- batch authorisation and result ----------------------------------------------------
        static XElement Authorise(Family f, XmlElement p)
        {
            List<XmlElement> docs = p.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == f.Doc).ToList();
            XmlElement first = docs.Count > 0 ? Xml.Child(docs[0], f.Inf) : null;
            string tpAmb = Xml.T(first, "tpAmb") ?? "2", cUF = Xml.T(first, "cUF") ?? "43", dh = Now;
            string retName = p.LocalName == "enviCTe" ? "retEnviCte" : "ret" + char.ToUpper(p.LocalName[0]) + p.LocalName.Substring(1);
            int cStat = 103; string motivo = "Lote recebido com sucesso";
            // The lot passes on idLote and at least one document only, with no XSD validation and
            // no cap on the number of documents, whereas SEFAZ validates the schema and takes at
            // most 50 NF-e per lot.
            if (first == null || string.IsNullOrEmpty(Direct(p, "idLote"))) { cStat = 225; motivo = "Rejeição: Falha no Schema XML do lote de " + f.Noun; }
            Lot lot = null;
            if (cStat == 103)
            {
                // Each document is judged at once, so the lot is finished before its receipt goes
                // out and consReci* here never gets 105 (lot still in processing), as it can from
                // SEFAZ.
                lot = new Lot { F = f, NRec = cUF + (++seqRec).ToString("D13"), CUF = cUF, Dh = dh, Versao = p.GetAttribute("versao") };
                lot.Prots = docs.Select(d => AuthoriseOne(f, d, lot)).ToList();
                Lots[lot.NRec] = lot;
            }
            if (f != NFe)
                return R(f, p, retName, E(f, "tpAmb", tpAmb), E(f, "cUF", cUF), E(f, "verAplic", VerAplic), E(f, "cStat", cStat), E(f, "xMotivo", motivo),
                    lot == null ? null : E(f, "infRec", new object[] { E(f, "nRec", lot.NRec), E(f, "dhRecbto", dh), E(f, "tMed", 1) }));
            // indSinc=1 gets the protocols inline for any number of NF-e here; SEFAZ answers
            // synchronously only for a lot of one NF-e and rejects a synchronous lot of more.
            bool sync = Direct(p, "indSinc") == "1" && lot != null;
            return R(f, p, retName, E(f, "tpAmb", tpAmb), E(f, "verAplic", VerAplic), E(f, "cStat", sync ? 104 : cStat),
                E(f, "xMotivo", sync ? "Lote processado" : motivo), E(f, "cUF", cUF), E(f, "dhRecbto", dh),
                sync ? (object)lot.Prots : lot == null ? null : E(f, "infRec", new object[] { E(f, "nRec", lot.NRec), E(f, "tMed", 1) }));
        }

        static XElement AuthoriseOne(Family f, XmlElement d, Lot lot)
        {
            XmlElement inf = Xml.Child(d, f.Inf);
            string id = inf == null ? "" : inf.GetAttribute("Id");
            string key = id.StartsWith(f.Doc) ? id.Substring(f.Doc.Length) : id;
            string tpAmb = Xml.T(inf, "tpAmb"), digVal = Xml.T(d, "DigestValue"), nProt = null, err;
            X509Certificate2 cert;
            int cStat; string motivo;
            Doc old;
            // The key is checked only for length and check digit; its parts are not compared with
            // cUF, dhEmi, CNPJ, mod, serie and nNF inside the document, which SEFAZ rejects when
            // they differ.
            if (!KeyOk(key)) { cStat = 236; motivo = "Rejeição: Chave de Acesso com dígito verificador inválido"; }
            else if ((err = Signature.Check(d, inf, out cert)) != null) { cStat = 297; motivo = "Rejeição: Assinatura difere do calculado (" + err + ")"; }
            else if (Docs.TryGetValue(key, out old)) { cStat = 204; motivo = "Rejeição: Duplicidade de " + f.Noun + " [nRec:" + old.NRec + "]"; }
            else if (f == NFe && Voided.Any(v => v[0] == key.Substring(6, 14) && v[1] == key.Substring(20, 2) && int.Parse(v[2]) == int.Parse(key.Substring(22, 3))
                && v[3] == key.Substring(2, 2) && long.Parse(v[4]) <= long.Parse(key.Substring(25, 9)) && long.Parse(key.Substring(25, 9)) <= long.Parse(v[5])))
            { cStat = 206; motivo = "Rejeição: NF-e já está inutilizada na Base de dados da SEFAZ"; }
            else if (f == NFe && Irregular(Xml.T(Xml.Child(inf, "dest"), "CNPJ")))
            { cStat = 302; motivo = "Uso Denegado: Irregularidade fiscal do destinatário"; nProt = NewProt(key.Substring(0, 2)); }
            else { cStat = 100; motivo = "Autorizado o uso d" + f.A + " " + f.Noun; nProt = NewProt(key.Substring(0, 2)); }
            XElement prot = new XElement((XNamespace)f.Ns + f.Prot, new XAttribute("versao", lot.Versao),
                E(f, "infProt", new object[] { nProt == null ? null : new XAttribute("Id", "ID" + nProt), E(f, "tpAmb", tpAmb), E(f, "verAplic", VerAplic),
                    E(f, f.Ch, key), E(f, "dhRecbto", lot.Dh), E(f, "nProt", nProt), E(f, "digVal", digVal), E(f, "cStat", cStat), E(f, "xMotivo", motivo) }));
            if (nProt != null)
            {
                XElement proc = new XElement((XNamespace)f.Ns + f.Proc, new XAttribute("versao", lot.Versao), Xml.ToX(d.OuterXml), prot);
                Doc doc = new Doc { F = f, Key = key, Status = cStat, NProt = nProt, NRec = lot.NRec, Dh = lot.Dh, ProcXml = proc.ToString(SaveOptions.DisableFormatting), Parties = PartiesOf(inf) };
                // Documents, lots and NSUs share one store whatever tpAmb says, so homologation
                // and production keys meet here, though SEFAZ keeps the two environments apart.
                Docs[key] = doc;
                AddNsu(f, key, "proc" + f.Doc + "_v" + lot.Versao + ".xsd", proc, doc.Parties);
            }
            return prot;
        }

        static XElement BatchResult(Family f, XmlElement p)
        {
            string nRec = Xml.T(p, "nRec");
            Lot lot;
            bool found = Lots.TryGetValue(nRec ?? "", out lot) && lot.F == f;
            return R(f, p, "ret" + char.ToUpper(p.LocalName[0]) + p.LocalName.Substring(1), E(f, "tpAmb", Xml.T(p, "tpAmb")), E(f, "verAplic", VerAplic),
                E(f, "nRec", nRec), E(f, "cStat", found ? 104 : 106), E(f, "xMotivo", found ? "Lote processado" : "Lote não localizado"),
                E(f, "cUF", found ? lot.CUF : (nRec ?? "43").PadRight(2).Substring(0, 2)), f == NFe ? E(f, "dhRecbto", found ? lot.Dh : Now) : null,
                found ? lot.Prots : null);
        }

        // ---- situation ---------------------------------------------------------------------------
        static XElement Situation(Family f, XmlElement p)
        {
            string key = Xml.T(p, f.Ch);
            Doc d = Find(f, key);
            int cStat = d == null ? 217 : d.Status;
            string motivo = d == null ? "Rejeição: " + f.Noun + " não consta na base de dados da SEFAZ"
                : d.Status == 100 ? "Autorizado o uso d" + f.A + " " + f.Noun
                : d.Status == 101 ? "Cancelamento de " + f.Noun + " homologado"
                : d.Status == 302 ? "Uso Denegado: Irregularidade fiscal do destinatário" : "Encerramento de " + f.Noun + " homologado";
            XElement prot = d == null ? null : XElement.Parse(d.ProcXml).Element((XNamespace)f.Ns + f.Prot);
            return R(f, p, "ret" + char.ToUpper(p.LocalName[0]) + p.LocalName.Substring(1), E(f, "tpAmb", Xml.T(p, "tpAmb")), E(f, "verAplic", VerAplic),
                E(f, "cStat", cStat), E(f, "xMotivo", motivo), E(f, "cUF", key != null && key.Length >= 2 ? key.Substring(0, 2) : null),
                f == NFe ? E(f, "dhRecbto", Now) : null, f == NFe ? E(f, f.Ch, key) : null, prot,
                d == null ? null : d.Events.Select(x => XElement.Parse(x)));
        }

        static Doc Find(Family f, string key)
        {
            Doc d;
            return key != null && Docs.TryGetValue(key, out d) && d.F == f ? d : null;
        }

        // ---- events ----------------------------------------------------------------------------
        static XElement EventBatch(Family f, XmlElement p)
        {
            List<XmlElement> evs = p.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "evento").ToList();
            XmlElement inf = evs.Count > 0 ? Xml.Child(evs[0], "infEvento") : null;
            bool ok = inf != null && !string.IsNullOrEmpty(Direct(p, "idLote"));
            return R(f, p, "retEnvEvento", E(f, "idLote", Direct(p, "idLote")), E(f, "tpAmb", Xml.T(inf, "tpAmb") ?? "2"), E(f, "verAplic", VerAplic),
                E(f, "cOrgao", Xml.T(inf, "cOrgao") ?? "91"), E(f, "cStat", ok ? 128 : 225),
                E(f, "xMotivo", ok ? "Lote de evento processado" : "Rejeição: Falha no Schema XML do lote de eventos"),
                ok ? evs.Select(e => Event(f, e)).ToList() : null);
        }

        static XElement Event(Family f, XmlElement ev)
        {
            XmlElement inf = Xml.Child(ev, "infEvento");
            string key = Xml.T(inf, f.Ch), tp = Xml.T(inf, "tpEvento"), seq = Xml.T(inf, "nSeqEvento"), cOrgao = Xml.T(inf, "cOrgao"), err;
            string versao = ev.GetAttribute("versao") != "" ? ev.GetAttribute("versao") : ((XmlElement)ev.ParentNode).GetAttribute("versao");
            Doc d = Find(f, key);
            X509Certificate2 cert;
            int cStat; string motivo, nProt = null;
            // Only the signature, key, presence, duplicate, status and protocol number are
            // checked; the author is not matched against the emitter or the parties and no
            // deadline applies, so, unlike SEFAZ, a cancellation days after authorisation or sent
            // by another CNPJ is registered here.
            if ((err = Signature.Check(ev, inf, out cert)) != null) { cStat = 297; motivo = "Rejeição: Assinatura difere do calculado (" + err + ")"; }
            else if (!KeyOk(key)) { cStat = 236; motivo = "Rejeição: Chave de Acesso com dígito verificador inválido"; }
            else if (d == null) { cStat = 217; motivo = "Rejeição: " + f.Noun + " não consta na base de dados da SEFAZ"; }
            else if (d.EventIds.Contains(tp + "|" + seq)) { cStat = 573; motivo = "Rejeição: Duplicidade de Evento"; }
            else if (d.Status == 101 && tp == "110111") { cStat = 218; motivo = "Rejeição: " + f.Noun + " já está cancelad" + f.A + " na base de dados da SEFAZ [nProt:" + d.NProt + "]"; }
            else if (d.Status == 101 || d.Status == 302) { cStat = 580; motivo = "Rejeição: O evento exige um" + (f.A == "a" ? "a " : " ") + f.Noun + " autorizad" + f.A; }
            else if (d.Status == 132) { cStat = 609; motivo = "Rejeição: MDF-e já está encerrado na base de dados da SEFAZ"; }
            else if ((tp == "110111" || tp == "110112") && Xml.T(Xml.Find(inf, "detEvento"), "nProt") != d.NProt) { cStat = 222; motivo = "Rejeição: Protocolo de Autorização de Uso difere do cadastrado"; }
            else if (!EventNames.ContainsKey(tp ?? "")) { cStat = 490; motivo = "Rejeição: Tipo do evento inválido"; }
            else
            {
                cStat = 135; motivo = "Evento registrado e vinculado a" + (f.A == "a" ? " " : "o ") + f.Noun;
                nProt = NewProt(key.Substring(0, 2));
                if (tp == "110111") d.Status = 101;
                if (tp == "110112") d.Status = 132;
            }
            XElement ret = new XElement((XNamespace)f.Ns + (f == NFe ? "retEvento" : "retEvento" + f.Doc), new XAttribute("versao", versao),
                E(f, "infEvento", new object[] { nProt == null ? null : new XAttribute("Id", "ID" + nProt), E(f, "tpAmb", Xml.T(inf, "tpAmb")), E(f, "verAplic", VerAplic),
                    E(f, "cOrgao", cOrgao), E(f, "cStat", cStat), E(f, "xMotivo", motivo), E(f, f.Ch, key), E(f, "tpEvento", tp),
                    E(f, "xEvento", tp != null && EventNames.ContainsKey(tp) ? EventNames[tp] : Xml.T(inf, "descEvento")), E(f, "nSeqEvento", seq),
                    E(f, "dhRegEvento", Now), E(f, "nProt", nProt) }));
            if (nProt != null)
            {
                d.EventIds.Add(tp + "|" + seq);
                XElement proc = new XElement((XNamespace)f.Ns + ("procEvento" + (f == NFe ? "NFe" : f.Doc)), new XAttribute("versao", versao), Xml.ToX(ev.OuterXml), ret);
                d.Events.Add(proc.ToString(SaveOptions.DisableFormatting));
                AddNsu(f, key, "procEvento" + (f == NFe ? "NFe" : f.Doc) + "_v" + versao + ".xsd", proc,
                    d.Parties.Concat(new[] { Xml.T(inf, "CNPJ"), Xml.T(inf, "CPF") }.Where(x => x != null)));
            }
            return ret;
        }

        // ---- v2 cancellation (cancNFe) and number voiding (inutNFe) ---------------------------------
        static XElement Cancel(Family f, XmlElement p)
        {
            XmlElement inf = Xml.Child(p, "infCanc");
            string key = Xml.T(inf, "chNFe"), err, nProt = null;
            Doc d = Find(f, key);
            X509Certificate2 cert;
            int cStat; string motivo;
            if ((err = Signature.Check(p, inf, out cert)) != null) { cStat = 297; motivo = "Rejeição: Assinatura difere do calculado (" + err + ")"; }
            else if (d == null) { cStat = 217; motivo = "Rejeição: NF-e não consta na base de dados da SEFAZ"; }
            else if (d.Status == 101) { cStat = 218; motivo = "Rejeição: NF-e já está cancelada na base de dados da SEFAZ [nProt:" + d.NProt + "]"; }
            else if (Xml.T(inf, "nProt") != d.NProt) { cStat = 222; motivo = "Rejeição: Protocolo de Autorização de Uso difere do cadastrado"; }
            else { cStat = 101; motivo = "Cancelamento de NF-e homologado"; nProt = NewProt(key.Substring(0, 2)); d.Status = 101; }
            return R(f, p, "retCancNFe", E(f, "infCanc", new object[] { nProt == null ? null : new XAttribute("Id", "ID" + nProt), E(f, "tpAmb", Xml.T(inf, "tpAmb")),
                E(f, "verAplic", VerAplic), E(f, "cStat", cStat), E(f, "xMotivo", motivo), E(f, "cUF", key != null && key.Length > 2 ? key.Substring(0, 2) : null),
                E(f, "chNFe", key), E(f, "dhRecbto", Now), E(f, "nProt", nProt) }));
        }

        static XElement Void(Family f, XmlElement p)
        {
            XmlElement inf = Xml.Child(p, "infInut");
            string cUF = Xml.T(inf, "cUF"), ano = Xml.T(inf, "ano"), cnpj = Xml.T(inf, "CNPJ"), mod = Xml.T(inf, "mod"), serie = Xml.T(inf, "serie"), err, nProt = null;
            long ini, fin;
            long.TryParse(Xml.T(inf, "nNFIni"), out ini);
            long.TryParse(Xml.T(inf, "nNFFin"), out fin);
            X509Certificate2 cert;
            int cStat; string motivo;
            Func<string, long, bool> same = (k, n) => k.Substring(6, 14) == cnpj && k.Substring(20, 2) == mod && int.Parse(k.Substring(22, 3)) == int.Parse(serie) && k.Substring(2, 2) == ano && ini <= n && n <= fin;
            if ((err = Signature.Check(p, inf, out cert)) != null) { cStat = 297; motivo = "Rejeição: Assinatura difere do calculado (" + err + ")"; }
            else if (!CnpjOk(cnpj)) { cStat = 207; motivo = "Rejeição: CNPJ do emitente inválido"; }
            else if (ini <= 0 || fin < ini) { cStat = 208; motivo = "Rejeição: Faixa de numeração inválida"; }
            else if (Voided.Any(v => v[0] == cnpj && v[1] == mod && int.Parse(v[2]) == int.Parse(serie) && v[3] == ano && long.Parse(v[4]) <= fin && ini <= long.Parse(v[5])))
            { cStat = 256; motivo = "Rejeição: Uma NF-e da faixa já está inutilizada na Base de dados da SEFAZ"; }
            else if (Docs.Values.Any(d => d.F == NFe && same(d.Key, long.Parse(d.Key.Substring(25, 9)))))
            { cStat = 241; motivo = "Rejeição: Um número da faixa já foi utilizado"; }
            else
            {
                cStat = 102; motivo = "Inutilização de número homologado"; nProt = NewProt(cUF);
                Voided.Add(new[] { cnpj, mod, serie, ano, ini.ToString(), fin.ToString() });
            }
            return R(f, p, "retInutNFe", E(f, "infInut", new object[] { nProt == null ? null : new XAttribute("Id", "ID" + nProt), E(f, "tpAmb", Xml.T(inf, "tpAmb")),
                E(f, "verAplic", VerAplic), E(f, "cStat", cStat), E(f, "xMotivo", motivo), E(f, "cUF", cUF), E(f, "ano", ano), E(f, "CNPJ", cnpj), E(f, "mod", mod),
                E(f, "serie", serie), E(f, "nNFIni", Xml.T(inf, "nNFIni")), E(f, "nNFFin", Xml.T(inf, "nNFFin")), E(f, "dhRecbto", Now), E(f, "nProt", nProt) }));
        }

        // ---- taxpayer registry (data/taxpayers.xml) -----------------------------------------------
        /// <summary>A recipient the registry holds as not active (cSit 0): its NF-e are denied (302).</summary>
        static bool Irregular(string cnpj)
        {
            XNamespace ns = NFe.Ns;
            // Only a recipient CNPJ with cSit 0 leads to 302 here; SEFAZ also denies for the
            // emitter's own irregularity (301), which this never gives, and a CPF recipient is
            // never denied.
            return cnpj != null && XElement.Load(Path.Combine(Program.DataDir, "taxpayers.xml")).Elements(ns + "infCad")
                .Any(c => (string)c.Element(ns + "CNPJ") == cnpj && (string)c.Element(ns + "cSit") == "0");
        }


        static XElement Registry(Family f, XmlElement p)
        {
            XmlElement inf = Xml.Child(p, "infCons");
            string uf = Xml.T(inf, "UF"), cnpj = Xml.T(inf, "CNPJ"), cpf = Xml.T(inf, "CPF"), ie = Xml.T(inf, "IE");
            XNamespace ns = f.Ns;
            List<XElement> found = XElement.Load(Path.Combine(Program.DataDir, "taxpayers.xml")).Elements(ns + "infCad")
                .Where(c => (string)c.Element(ns + "UF") == uf && (ie != null ? (string)c.Element(ns + "IE") == ie
                    : cnpj != null ? (string)c.Element(ns + "CNPJ") == cnpj : (string)c.Element(ns + "CPF") == cpf)).ToList();
            int cStat; string motivo;
            // 257 here only means the UF is not a state abbreviation; SEFAZ gives 257 when the
            // certificate's holder is not enabled to issue NF-e.
            if (UfCode(uf) == null) { cStat = 257; motivo = "Rejeição: Solicitante não habilitado para emissão da NF-e"; }
            else if (cnpj != null && !CnpjOk(cnpj)) { cStat = 258; motivo = "Rejeição: CNPJ da consulta inválido"; }
            else if (cnpj == null && ie == null && cpf != null && !CpfOk(cpf)) { cStat = 263; motivo = "Rejeição: CPF da consulta inválido"; }
            else if (found.Count == 0)
            {
                cStat = ie != null ? 261 : cnpj != null ? 259 : 264;
                motivo = "Rejeição: " + (ie != null ? "IE da consulta não cadastrada" : cnpj != null ? "CNPJ da consulta não cadastrado" : "CPF da consulta não cadastrado") + " como contribuinte na UF";
            }
            else { cStat = found.Count == 1 ? 111 : 112; motivo = found.Count == 1 ? "Consulta cadastro com uma ocorrência" : "Consulta cadastro com mais de uma ocorrência"; }
            return R(f, p, "retConsCad", E(f, "infCons", new object[] { E(f, "verAplic", VerAplic), E(f, "cStat", cStat), E(f, "xMotivo", motivo), E(f, "UF", uf),
                E(f, "IE", ie), E(f, "CNPJ", ie == null ? cnpj : null), E(f, "CPF", ie == null && cnpj == null ? cpf : null), E(f, "dhCons", Now), E(f, "cUF", UfCode(uf)),
                cStat < 200 ? found : null }));
        }

        // ---- DF-e distribution and NF-e download ---------------------------------------------------
        static XElement Distribution(Family f, XmlElement p)
        {
            string who = Direct(p, "CNPJ") ?? Direct(p, "CPF");
            // Every matching party gets the full procNFe or procEvento document here, while SEFAZ
            // sends a recipient only the resNFe summary until it has manifested; there is no
            // request-rate limit either, where SEFAZ answers excess queries with 656.
            List<NsuEntry> mine = Nsus.Where(n => n.Ns == f.Ns && n.Parties.Contains(who)).ToList();
            XmlElement dist = Xml.Child(p, "distNSU"), cons = Xml.Child(p, "consNSU");
            XmlElement byKey = p.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName.StartsWith("consCh"));
            long ult = 0;
            List<NsuEntry> sel;
            if (dist != null) { long.TryParse(Xml.T(dist, "ultNSU"), out ult); sel = mine.Where(n => n.Nsu > ult).Take(50).ToList(); }
            else if (cons != null) { long nsu; long.TryParse(Xml.T(cons, "NSU"), out nsu); sel = mine.Where(n => n.Nsu == nsu).ToList(); }
            else { string key = byKey == null ? null : byKey.InnerText.Trim(); sel = mine.Where(n => n.Key == key && n.Schema.StartsWith("proc" + f.Doc)).ToList(); }
            long max = mine.Count == 0 ? 0 : mine.Max(n => n.Nsu);
            long last = sel.Count > 0 ? sel.Max(n => n.Nsu) : Math.Max(ult, max);
            return R(f, p, "retDistDFeInt", E(f, "tpAmb", Direct(p, "tpAmb")), E(f, "verAplic", VerAplic), E(f, "cStat", sel.Count > 0 ? 138 : 137),
                E(f, "xMotivo", sel.Count > 0 ? "Documento localizado" : "Nenhum documento localizado"), E(f, "dhResp", Now),
                E(f, "ultNSU", last.ToString("D15")), E(f, "maxNSU", max.ToString("D15")),
                sel.Count == 0 ? null : E(f, "loteDistDFeInt", sel.Select(n => new XElement((XNamespace)f.Ns + "docZip",
                    new XAttribute("NSU", n.Nsu.ToString("D15")), new XAttribute("schema", n.Schema), Gzip(n.Xml))).ToList()));
        }

        static string Gzip(string xml)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress))
                {
                    byte[] b = Encoding.UTF8.GetBytes(xml);
                    gz.Write(b, 0, b.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        static XElement Download(Family f, XmlElement p)
        {
            string key = Xml.T(p, "chNFe"), who = Xml.T(p, "CNPJ") ?? Xml.T(p, "CPF");
            Doc d = Find(NFe, key);
            bool ok = d != null && d.Parties.Contains(who);
            return R(f, p, "retDownloadNFe", E(f, "tpAmb", Xml.T(p, "tpAmb")), E(f, "verAplic", VerAplic), E(f, "cStat", 139), E(f, "xMotivo", "Pedido de Download processado"),
                E(f, "dhResp", Now), E(f, "retNFe", new object[] { E(f, "chNFe", key), E(f, "cStat", ok ? 140 : 217),
                    E(f, "xMotivo", ok ? "Download disponibilizado" : "Rejeição: NF-e não consta na base de dados da SEFAZ"),
                    ok ? E(f, "procNFe", XElement.Parse(d.ProcXml)) : null }));
        }
    }
}

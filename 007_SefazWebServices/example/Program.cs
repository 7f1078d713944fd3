/*
 * Drives any request class by reflection. args[0] picks a type in SefazRequisicao's assembly, with
 * the name matched ignoring case. Each Name=value argument is converted to its member's type and
 * set. The first public parameterless method whose name starts with Envia is invoked. An exception
 * thrown inside that method is reported with exit code 1. A missing argument, an unknown class or
 * member, or an argument without '=' throws out of Main. Print then lists the reply, nesting into
 * the library's own types.
 */
using System;
using System.Linq;
using System.Reflection;
using Sefaz.WebServices;

// Starts one request of 007 from the folder that holds Sefaz.xml:
//   SefazWebServices.Example.exe <Class> [Name=value ...]
// creates Sefaz.WebServices.<Class>, sets its properties or fields from the Name=value arguments,
// calls its Envia* method and prints the fields of the reply (Name=value, one a line). With no reply
// (Contingencia=true) it prints the request it built, signed and validated instead.
class Program
{
    static int Main(string[] args)
    {
        // With throwOnError true, an unknown class name throws instead of returning null. Running
        // with no arguments fails here on args[0].
        Type type = typeof(SefazRequisicao).Assembly.GetType("Sefaz.WebServices." + args[0], true, true);
        // The type needs a public parameterless constructor.
        object request = Activator.CreateInstance(type);
        foreach (string arg in args.Skip(1))
        {
            int eq = arg.IndexOf('=');
            // Indexing [0] throws when no public instance member has this name. If several members
            // match, the first one is used.
            MemberInfo member = type.GetMember(arg.Substring(0, eq), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)[0];
            Type memberType = member is PropertyInfo ? ((PropertyInfo)member).PropertyType : ((FieldInfo)member).FieldType;
            string text = arg.Substring(eq + 1);
            // Enum.Parse takes a member name or a number, so Ambiente=2 and Ambiente=KHomologacao
            // give the same value. Convert.ChangeType parses with the current culture.
            object value = memberType.IsEnum ? Enum.Parse(memberType, text) : Convert.ChangeType(text, memberType);
            if (member is PropertyInfo) ((PropertyInfo)member).SetValue(request, value);
            else ((FieldInfo)member).SetValue(request, value);
        }
        // First throws if no method qualifies. GetMethods returns methods in no fixed order, so a
        // type with several Envia* methods has no fixed choice.
        MethodInfo envia = type.GetMethods().First(m => m.Name.StartsWith("Envia") && m.GetParameters().Length == 0);
        object resposta;
        try
        {
            // Reflection wraps any exception from the method in TargetInvocationException, and the
            // real error is its InnerException.
            resposta = envia.Invoke(request, null);
        }
        catch (TargetInvocationException e)
        {
            Console.WriteLine("Erro (" + e.InnerException.GetType().FullName + "): " + e.InnerException.Message);
            return 1;
        }
        // Printed whenever the type has this property, even when it is null, which prints
        // "QRCodeUrl=".
        PropertyInfo qrCode = type.GetProperty("QRCodeUrl");
        if (qrCode != null)
            Console.WriteLine("QRCodeUrl=" + qrCode.GetValue(request));
        // A null reply is read as not sent. The cast requires the request type to derive from
        // WebServiceRequest.
        if (resposta == null)
            Console.WriteLine("Não enviado (Contingencia). Xml=" + ((WebServiceRequest)request).Xml);
        else
            Print(type.Name + ".Resposta.", resposta, 0);
        return 0;
    }

    /// <summary>
    /// Lists public fields and non-indexed properties. It descends into non-enum values whose type
    /// is in Sefaz.WebServices, which gives prefixes such as ConsultaStatusServico.Resposta.X.Y=.
    /// </summary>
    static void Print(string prefix, object o, int depth)
    {
        foreach (MemberInfo m in o.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance)
                     .Where(m => m is FieldInfo || (m is PropertyInfo && ((PropertyInfo)m).GetIndexParameters().Length == 0)))
        {
            object v;
            // A getter that throws prints "(message)" instead of stopping the listing.
            try { v = m is FieldInfo ? ((FieldInfo)m).GetValue(o) : ((PropertyInfo)m).GetValue(o); }
            catch (TargetInvocationException e) { v = "(" + e.InnerException.Message + ")"; }
            // depth < 2 allows at most two nested levels below the reply. Deeper objects print
            // through ToString, which also stops cycles.
            if (v != null && depth < 2 && v.GetType().Namespace == "Sefaz.WebServices" && !v.GetType().IsEnum)
                Print(prefix + m.Name + ".", v, depth + 1);
            else
            {
                string s = Convert.ToString(v);
                // Convert.ToString of null is "". Text over 300 characters is cut: a
                // 1200-character value prints 300 characters, then "... (1200 caracteres)".
                Console.WriteLine(prefix + m.Name + "=" + (s.Length > 300 ? s.Substring(0, 300) + "... (" + s.Length + " caracteres)" : s));
            }
        }
    }
}

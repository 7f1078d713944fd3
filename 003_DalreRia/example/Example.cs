using System;
using System.Reflection;

namespace DalreRia
{
    /// <summary>
    /// Short example of the COM class EnviaEmail: each argument Propriedade=valor sets one property
    /// (lists such as DestinatarioCopiaEmail separated by ','); the argument EnviarEmail2 calls that
    /// method instead of EnviarEmail. Prints what the method returns.
    /// </summary>
    public static class Example
    {
        public static int Main(string[] args)
        {
            EnviaEmail email = new EnviaEmail();
            bool segunda = false;
            foreach (string arg in args)
            {
                int igual = arg.IndexOf('=');
                if (igual < 0) { segunda = arg == "EnviarEmail2"; continue; }
                PropertyInfo prop = typeof(EnviaEmail).GetProperty(arg.Substring(0, igual));
                string valor = arg.Substring(igual + 1);
                if (prop.PropertyType == typeof(string[]))
                    prop.SetValue(email, valor.Split(','));
                else
                    prop.SetValue(email, Convert.ChangeType(valor, prop.PropertyType));
            }
            try
            {
                Console.WriteLine(segunda ? email.EnviarEmail2() : email.EnviarEmail());
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}

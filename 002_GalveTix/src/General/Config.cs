using System.Configuration;

namespace GalveTix.General
{
    /// <summary>
    /// Settings read from the host's configuration file (appSettings): "StringConexao" is the
    /// database connection string and "WebService.&lt;name&gt;" the address of each web service.
    /// </summary>
    public static class Config
    {
        public static string stringConexao
        {
            get { return ConfigurationManager.AppSettings["StringConexao"]; }
        }

        public static string getWebServiceUrl(string serviceName)
        {
            string url = ConfigurationManager.AppSettings["WebService." + serviceName];
            if (string.IsNullOrEmpty(url))
                throw new ConfigurationErrorsException("Endereço do web service " + serviceName + " não configurado (appSettings WebService." + serviceName + ").");
            return url;
        }
    }
}

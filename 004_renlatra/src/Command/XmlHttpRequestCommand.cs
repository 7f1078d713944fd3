/*
 * Performs a single HTTP request from command-line parameters and reports the method, URL, status
 * code and response body as output values. Prepare reads the -x method, the -h headers, the
 * two-value -d body and the positional URL, and creates the HttpClient. Execute adds the headers
 * to that client, sends the request synchronously by waiting on the task, and reads the body as a
 * string. The factory maps the keys xhr and xmlhttprequest to this command.
 */
namespace renlatra.Command
{
    using renlatra.IO;
    using System;
    using System.Net.Http;
    using System.Text;

    internal class XmlHttpRequestCommand : BaseCommand
    {
        private HttpClient Client;

        private CommandParam DataParam;

        private CommandParam HeaderParam;

        private CommandParam MethodParam;

        private CommandParam UrlParam;

        public XmlHttpRequestCommand() : base("XmlHttpRequest")
        {
        }

        protected override void Prepare(CommandLineArgs args)
        {
            base.Prepare(args);
            this.MethodParam = new CommandParam(args, "x", 1, 1, false);
            this.HeaderParam = new CommandParam(args, "h", 1, 99, false);
            // -d takes two values, the body text and its media type, which become UTF-8
            // StringContent.
            this.DataParam = new CommandParam(args, "d", 2, 2, false);
            this.UrlParam = new CommandParam(args, 1, 1);
            this.Client = new HttpClient();
        }

        protected override CommandResponseOutput Execute(CommandLineArgs args)
        {
            var commandResponseOutput = new CommandResponseOutput(this);
            // Method names are compared case-sensitively, so only GET, POST, PUT and DELETE
            // written in capitals are accepted.
            var method = "GET";
            if (this.MethodParam.Exists)
            {
                method = this.MethodParam.Values[0];
            }
            if (this.HeaderParam.Exists)
            {
                foreach (var header in this.HeaderParam.Values)
                {
                    // The header name ends at the first '=' or ':'; the value after it is kept as
                    // written. A value with no separator leaves separator at -1 and Substring throws.
                    var separator = header.IndexOfAny(new[] { '=', ':' });
                    var key = header.Substring(0, separator).Trim();
                    var value = header.Substring(separator + 1).Trim();
                    // Headers go on DefaultRequestHeaders, which rejects content headers such as
                    // Content-Type; the body's type comes from the second -d value instead.
                    this.Client.DefaultRequestHeaders.Add(key, value);
                }
            }
            var url = this.UrlParam.Values[0];
            StringContent content = null;
            // The body is sent only with POST and PUT; GET and DELETE ignore -d.
            if (this.DataParam.Exists)
            {
                content = new StringContent(this.DataParam.Values[0], Encoding.UTF8, this.DataParam.Values[1]);
            }
            System.Threading.Tasks.Task<HttpResponseMessage> task;
            if (method == "GET")
            {
                task = this.Client.GetAsync(url);
            }
            else if (method == "POST")
            {
                task = this.Client.PostAsync(url, content);
            }
            else if (method == "PUT")
            {
                task = this.Client.PutAsync(url, content);
            }
            else
            {
                if (!(method == "DELETE"))
                {
                    throw new Exception("Método inválido");
                }
                task = this.Client.DeleteAsync(url);
            }
            // Wait blocks until the response arrives, and a failure surfaces as
            // AggregateException. Non-success status codes do not throw and are reported like any
            // other status.
            task.Wait();
            var statusCode = (int)task.Result.StatusCode;
            var bodyTask = task.Result.Content.ReadAsStringAsync();
            bodyTask.Wait();
            commandResponseOutput.Values["Method"] = method;
            commandResponseOutput.Values["Url"] = this.UrlParam.Values[0];
            commandResponseOutput.Values["Status"] = statusCode.ToString();
            commandResponseOutput.Values["Resposta"] = bodyTask.Result;
            return commandResponseOutput;
        }
    }

    internal class XmlHttpRequestCommandFactory : BaseCommandFactory
    {
        public override BaseCommand Create()
        {
            return new XmlHttpRequestCommand();
        }

        public override string[] GetCommandKeys()
        {
            return new[] { "xhr", "xmlhttprequest" };
        }
    }
}

// Stand-in for Mono.Zeroconf (Debian's crashes the process under Mono here, NuGet serves none):
// the members that alvoLin's ServicePublisher calls. A registration is an avahi-publish process
// that keeps the service published until Dispose, or until this process ends: a shell ends it
// when the pipe on its standard input, which only this process writes, closes.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Mono.Zeroconf
{
    public class TxtRecord
    {
        internal List<string> items = new List<string>();

        public void Add(string key, string value)
        {
            items.Add(key + "=" + value);
        }
    }

    public class RegisterService : IDisposable
    {
        public string Name;
        public ushort UPort;
        public string RegType;
        public string ReplyDomain;
        public TxtRecord TxtRecord;

        private Process publisher;

        public void Register()
        {
            ProcessStartInfo psi = new ProcessStartInfo("sh");
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            psi.Arguments = "-s " + quote(Name) + " " + RegType + " " + UPort;
            if (ReplyDomain != null && ReplyDomain != "local.")
                psi.Arguments = "-d " + quote(ReplyDomain) + " " + psi.Arguments;
            if (TxtRecord != null)
                foreach (string item in TxtRecord.items)
                    psi.Arguments += " " + quote(item);
            psi.Arguments = "-c " + quote("avahi-publish \"$@\" & cat > /dev/null; kill $!") + " avahi-publish " + psi.Arguments;
            publisher = Process.Start(psi);
        }

        private static string quote(string s)
        {
            return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        public void Dispose()
        {
            if (publisher != null && !publisher.HasExited)
            {
                publisher.StandardInput.Close();
                publisher.WaitForExit();
            }
            publisher = null;
        }
    }
}

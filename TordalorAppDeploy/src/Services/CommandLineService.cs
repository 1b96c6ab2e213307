/*
 * Parses the arguments into two switches and two positional values. A switch may appear anywhere,
 * in any case, with a / or - prefix, and it is removed before the values are taken. The first two
 * remaining arguments become the application id and the certificate path, and any that are missing
 * are null.
 */
using System;
using System.Linq;
using TordalorAppDeployInterfaces;

namespace TordalorAppDeploy
{
    /// <summary>The program's arguments: applicationId certificatePath [/IgnoreUpdate] [/Register].</summary>
    public class CommandLineService : ICommandLineService
    {
        public CommandLineService(string[] args)
        {
            IgnoreUpdate = args.Any(a => IsSwitch(a, "IgnoreUpdate"));
            Register = args.Any(a => IsSwitch(a, "Register"));
            // For example, -ignoreupdate App pub.cer /Register leaves App and pub.cer. A lone "/"
            // or an unknown switch such as /Foo stays in as a value.
            var values = args.Where(a => !IsSwitch(a, "IgnoreUpdate") && !IsSwitch(a, "Register")).ToArray();
            ApplicationId = values.Length > 0 ? values[0] : null;
            CertificatePath = values.Length > 1 ? values[1] : null;
        }

        public string ApplicationId { get; }
        public string CertificatePath { get; }
        public bool IgnoreUpdate { get; }
        public bool Register { get; }

        private static bool IsSwitch(string argument, string name)
        {
            // Needs at least one character after the prefix, and it must equal one of the two
            // known names exactly, ignoring case.
            return argument.Length > 1 && (argument[0] == '/' || argument[0] == '-') && String.Equals(argument.Substring(1), name, StringComparison.OrdinalIgnoreCase);
        }
    }
}

/*
 * Entry point: parses an optional -p/--path option and runs one upload session rooted there. Only
 * parse errors flagged StopsProcessing end the program early; other parse errors still start the
 * upload.
 */
using CommandLine;
using System.Linq;

[assembly: log4net.Config.XmlConfigurator]

namespace TalriVel
{
    internal class Options
    {
        [Option('p', "path", Required = false, HelpText = "Path to the TalriVel and SolterelConfig.xml")]
        public string InputPath { get; set; }
    }

    internal class Program
    {
        static void Main(string[] args)
        {
            string path = string.Empty;
            bool stop = false;
            CommandLine.Parser.Default.ParseArguments<Options>(args)
                        .WithParsed<Options>(o =>
                        {
                            if (!string.IsNullOrWhiteSpace(o.InputPath))
                            {
                                path = o.InputPath;
                            }
                        })
                .WithNotParsed<Options>(errors =>
                {
                    stop = errors.Any(e => e.StopsProcessing);
                });

            if (stop)
            {
                return;
            }

            // path stays empty unless a non-blank value was parsed, which leaves the uploader on
            // the application base directory.
            GaldanexRESTUpload gru = new GaldanexRESTUpload(path);
            gru.StartUpload();
        }
    }
}

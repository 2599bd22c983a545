/*
 * End-to-end tests that run the built TalriVel.dll as a child process against a GaldanexServer
 * process. StandInService is a class fixture: xUnit starts it once, shares it across every test in
 * ProgramTests and disposes it at the end. Because xUnit creates a new test-class instance per
 * test, each test gets its own GUID folder and username, so records on the shared server never mix
 * between tests. Each test writes SolterelConfig.xml and its data files with WriteConfig, runs the
 * program with RunProgram, and then checks the exit code, the console text, the files written and
 * the server's view through GetAPIProgress.
 */
using MilaTra;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using Xunit;

namespace TalriVel.Tests
{
    /// <summary>
    /// Starts the stand-in data service from stubs/ on the port that the program's App.config names.
    /// </summary>
    public class StandInService : IDisposable
    {
        public string Address { get; }
        private readonly Process server;

        public StandInService()
        {
            // Reads the same ProgressServiceAddress the program will use, so the server listens
            // where the program calls; Single throws if the key is absent or repeated.
            string progress = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "TalriVel.dll.config")).Descendants("add")
                .Single(a => (string)a.Attribute("key") == "ProgressServiceAddress").Attribute("value").Value;
            var uri = new Uri(progress);
            Address = $"{uri.Scheme}://{uri.Authority}";
            server = Process.Start(new ProcessStartInfo("dotnet", $"GaldanexServer.dll --urls {Address}")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
            });
            // Polls for a TCP connection up to 100 times, 200 ms apart (about 20 s), and returns
            // at the first success; if none succeeds, the constructor still ends and the first
            // request fails instead.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using var client = new TcpClient(uri.Host, uri.Port);
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
        }

        public string GetAPIProgress(string username)
        {
            return Call("GetAPIProgress", ("username", username));
        }

        /// <summary>
        /// Encodes the form the same way as Progress.Call but does not check the status, so it
        /// returns the body of any reply.
        /// </summary>
        public string Call(string method, params (string Name, string Value)[] parameters)
        {
            using var client = new HttpClient();
            var form = new FormUrlEncodedContent(parameters.Select(p => new KeyValuePair<string, string>(p.Name, p.Value)));
            return client.PostAsync($"{Address}/Progress/{method}", form).Result.Content.ReadAsStringAsync().Result;
        }

        public void Dispose()
        {
            // true kills the whole process tree, not just the dotnet host.
            server.Kill(true);
        }
    }

    public class ProgramTests : IClassFixture<StandInService>, IDisposable
    {
        private readonly StandInService service;
        private readonly string folder = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, Guid.NewGuid().ToString())).FullName;
        /// <summary>
        /// The server filters every query by username, so the "[]" assertions see only this test's
        /// uploads.
        /// </summary>
        private readonly string username = Guid.NewGuid() + "@users.example";

        public ProgramTests(StandInService service)
        {
            this.service = service;
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private void WriteConfig(Action<ImportConfig> change)
        {
            var config = new ImportConfig
            {
                ServiceAddress = service.Address + "/upload", Username = username, Password = "secret",
                DataPath = "data", WritePath = "results", DatasetName = "Test", RunUnattended = true,
                DatasetFileList = new List<DataSetFile>
                {
                    new DataSetFile { Filename = "waitlist.csv", GaldanexDataType = GaldanexDataType.GaldanexWaitList },
                    new DataSetFile { Filename = "activity.csv", GaldanexDataType = GaldanexDataType.GaldanexActivityBased },
                },
                Reports = new List<Report> { new Report { ReportName = "Summary" }, new Report { ReportName = "Forecast" } },
            };
            change(config);
            Directory.CreateDirectory(Path.Combine(folder, "data"));
            // One header and three data rows, plus a blank line and a ",," line; the server counts
            // every non-whitespace line after the header, so the expected count of 3 holds only if
            // the program drops the ",," line before upload.
            File.WriteAllText(Path.Combine(folder, "data", "waitlist.csv"), "QID,MID\nQ1,S1\n\n,,\nQ2,S1\nQ3,S2\n");
            // Two data rows, the expected count for activity.csv.
            File.WriteAllText(Path.Combine(folder, "data", "activity.csv"), "Year,Hours\n2025,30\n2025,32\n");
            using (var writer = File.CreateText(Path.Combine(folder, "SolterelConfig.xml")))
            {
                new XmlSerializer(typeof(ImportConfig)).Serialize(writer, config);
            }
        }

        private (int ExitCode, string Output) RunProgram(string input = "")
        {
            // a relative folder, as a user types it
            var info = new ProcessStartInfo("dotnet", $"TalriVel.dll -p \"{Path.GetRelativePath(AppContext.BaseDirectory, folder)}\"")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using Process program = Process.Start(info);
            // Closing stdin after writing makes any further console read in the program see end of
            // input instead of waiting.
            program.StandardInput.Write(input);
            program.StandardInput.Close();
            // Both pipes are drained asynchronously before waiting, so a full stdout or stderr
            // buffer cannot stall the child.
            var error = program.StandardError.ReadToEndAsync();
            var output = program.StandardOutput.ReadToEndAsync();
            // Two minutes is well above the server's sleeps: 2 s per step, twice per file, plus
            // one final step, is 10 s for two files.
            bool exited = program.WaitForExit(120000);
            if (!exited)
            {
                program.Kill(true);
            }
            Assert.True(exited, "the program did not end");
            // Stdout and stderr are joined, so an assertion matches text written to either stream.
            return (program.ExitCode, output.Result + error.Result);
        }

        [Fact]
        public void UploadsFollowsAndDownloadsTheResults()
        {
            WriteConfig(c => { });

            var (exitCode, output) = RunProgram();

            Assert.Equal(0, exitCode);
            Assert.Contains("Test: Ready For Download", output);
            foreach (string report in new[] { "Summary.csv", "Forecast.csv" })
            {
                Assert.Equal(new[] { "FileName,DataType,Rows", "waitlist.csv,GaldanexWaitList,3", "activity.csv,GaldanexActivityBased,2" },
                    File.ReadAllLines(Path.Combine(folder, "results", report)));
            }
            // The downloaded zip must not remain in the results folder.
            Assert.False(File.Exists(Path.Combine(folder, "results", "GaldanexData.zip")));
            // Every line that is empty once commas are removed must be gone from the data file
            // itself.
            Assert.DoesNotContain(File.ReadAllLines(Path.Combine(folder, "data", "waitlist.csv")), l => string.IsNullOrWhiteSpace(l.Replace(",", "")));
            // GetAPIProgress omits downloaded records, so "[]" shows the program marked its upload
            // downloaded.
            Assert.Equal("[]", service.GetAPIProgress(username));
        }

        [Fact]
        public void AFailedUploadIsReportedAndDoesNotHoldUpTheNextRun()
        {
            // The server has no /missing route and answers 404 NotFound.
            WriteConfig(c => c.ServiceAddress = service.Address + "/missing");

            var (exitCode, output) = RunProgram();

            Assert.NotEqual(0, exitCode);
            Assert.Contains("API response: NotFound", output);

            WriteConfig(c => { });

            (exitCode, output) = RunProgram();

            Assert.Equal(0, exitCode);
            // Per the assertions, the second run reports the first run's failure under "Processing
            // Error:" and still produces its own results.
            Assert.Contains("Processing Error: API response: NotFound", output);
            Assert.True(File.Exists(Path.Combine(folder, "results", "Summary.csv")));
        }

        [Fact]
        public void AFinishedDatasetWithoutAFileIsNotReportedSaved()
        {
            WriteConfig(c => c.RunUnattended = false);
            // a dataset whose processing failed: finished, with no file to download
            string id = service.Call("NewProgress", ("username", username));
            using (var client = new HttpClient())
            {
                // Matches the server's
                // Username:Password:UseBackground:progressId:WritePath:EmailReport:totalrowcount:totalreportcount
                // layout; False for UseBackground makes the server process the upload before
                // replying.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{username}:secret:False:{id}:results:False:0:0")));
                // An empty byte array is not a zip, so the server's processing fails and the
                // record has no Results; GetFile then answers 204 and Progress.GetFile returns
                // null.
                client.PostAsync(service.Address + "/upload", new MultipartFormDataContent { { new ByteArrayContent(new byte[0]), "GaldanexData", "GaldanexData.zip" } }).Wait();
            }

            // yes to the download, then the input ends
            var (exitCode, output) = RunProgram("Y\n");

            Assert.Equal(0, exitCode);
            Assert.Contains("Do you want to save for Later?", output);
            // The program offers the download but saves nothing, because there is no file to
            // fetch.
            Assert.DoesNotContain("Files Saved", output);
        }

        [Fact]
        public void StopsOnAConfigWithoutPassword()
        {
            WriteConfig(c => c.Password = null);

            var (exitCode, output) = RunProgram();

            Assert.NotEqual(0, exitCode);
            Assert.Contains("Password not set", output);
        }

        [Fact]
        public void UploadsNothingWhenADataFileIsMissing()
        {
            // The second data file cannot be found, so the run ends with exit code 0 and creates
            // no record on the server.
            WriteConfig(c => c.DatasetFileList[1].Filename = "missing.csv");

            var (exitCode, output) = RunProgram();

            Assert.Equal(0, exitCode);
            Assert.Contains("Unable to resolve Data file", output);
            Assert.Equal("[]", service.GetAPIProgress(username));
        }

        [Fact]
        public void BuildSampleConfigFileWritesTheConfigThatIsRead()
        {
            // Writes the sample into the test folder; the test then reads it back with
            // XmlSerializer to show that the sample loads as an ImportConfig with its example
            // values.
            new GaldanexRESTUpload(folder).BuildSampleConfigFile();

            using var reader = File.OpenText(Path.Combine(folder, "SolterelConfig.xml"));
            var config = (ImportConfig)new XmlSerializer(typeof(ImportConfig)).Deserialize(reader);
            Assert.Equal("ServiceAddress", config.ServiceAddress);
            Assert.Equal(new float[] { 1.1f, 1.2f, 1.4f }, config.DatasetFileList.Single().FutWaitTimes);
            Assert.Equal(GaldanexDataType.GaldanexActivityBased, config.DatasetFileList.Single().GaldanexDataType);
            Assert.Equal("user1@users.example,user2@users.example", config.Reports.Single().ShareReportDistributionList);
        }
    }
}

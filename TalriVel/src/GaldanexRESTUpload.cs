/*
 * Drives a console client that zips the configured data files, posts them to a remote service and
 * brings finished results back to disk. StartUpload reads SolterelConfig.xml into importConfig and
 * checks that the data files exist. It then offers to download datasets that are already complete,
 * and runs BeginUpload. BeginUpload builds an in-memory zip, counting rows as it goes, and posts
 * it with the row and report totals packed into the Authorization header. UpdateProgress then
 * polls until nothing is running and hands off to DownloadCompleteDatasets, which extracts each
 * result zip into its client folder. Console cursor fields are shared between the polling display
 * and the download messages so both redraw in place.
 */
using MilaTra;
using TalriVel.APIProgress;
using Ionic.Zip;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace TalriVel
{
    public class GaldanexRESTUpload
    {
        /// <summary>
        /// Resolved through ResolvedPath, so it sits in the input folder or, when no path was
        /// given, in the application base directory.
        /// </summary>
        private static string solterelConfigFile = "SolterelConfig.xml";
        private static string galdanexDateSettings = "DateSettings.csv";
        private readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private Progress myprogress;
        private List<UserProgress> mylist;
        private string missingfile;
        /// <summary>
        /// Null or blank when no path was given; ResolvedPath then falls back to the application
        /// base directory.
        /// </summary>
        private string inputPath { get; set; }
        /// <summary>
        /// Stays null until StartUpload calls ReadConfigFile; WritePath, DataPath and most methods
        /// dereference it, so they must run after that.
        /// </summary>
        private ImportConfig importConfig;
        /// <summary>
        /// When true, YesNo answers yes without reading input; DownloadCompleteDatasets turns it
        /// off briefly so its save-for-later question still waits for a reply.
        /// </summary>
        private bool RunUnattended = false;
        /// <summary>
        /// Set from NewProgress in UploadData; CreateException reports against whatever value it
        /// holds at that moment, which is 0 before the first upload.
        /// </summary>
        public int progressId = 0;
        /// <summary>
        /// Console row where the progress block starts; each poll in UpdateProgress moves back here
        /// to redraw the list over its previous copy.
        /// </summary>
        private int progresscursorposition = 11;
        private int filesavecursorposition = 0;
        /// <summary>
        /// Count of datasets handled by DownloadCompleteDatasets on this instance; UpdateProgress
        /// pads its display with this many blank lines, and the download loop uses it to step the
        /// cursor.
        /// </summary>
        private int completecount = 0;
        /// <summary>
        /// Grows by two per handled dataset; together with completecount it sets how far down the
        /// download loop moves the cursor.
        /// </summary>
        private int filecursor = 1;
        private int maxrowcount = 0;
        private int RowCountForBackground = 0;
        private HttpClient httpClient = new HttpClient();
        private bool hasprogress = false;
        /// <summary>
        /// Sum of counted rows across every data file zipped by this instance, filled by
        /// GetRowCount and sent in the Authorization header; it is never reset, so a second zip
        /// adds on top.
        /// </summary>
        private int totalrowcount = 0;
        /// <summary>
        /// Set from the report list in ReadConfigFile so the upload header can carry it.
        /// </summary>
        private int totalreportcount = 0;
        public GaldanexRESTUpload(string path)
        {
            // A non-blank path is made absolute against the current working directory; a null or
            // blank one is kept so ResolvedPath falls back to the base directory.
            inputPath = string.IsNullOrWhiteSpace(path) ? path : Path.GetFullPath(path);
        }
        /// <summary>
        /// Resolved on every access; WritePath and DataPath fail if read before ReadConfigFile has
        /// filled importConfig.
        /// </summary>
        private string pathToGaldanexConfig => ResolvedPath(solterelConfigFile);
        private string WritePath => ResolvedPath(importConfig.WritePath);
        private string DataPath => ResolvedPath(importConfig.DataPath);

        public bool UseBackground => true;

        /// <summary>
        /// Turns a config value into a usable path. A value containing ':' or ';' is taken as
        /// already absolute, with ';' turned back into ':', so a path in the semicolon form used in
        /// the upload header, for example "D;\Out", resolves to "D:\Out". Otherwise it is joined to
        /// inputPath, or to the application base directory when inputPath is blank; a rooted value
        /// still wins inside Path.Combine.
        /// </summary>
        private string ResolvedPath(string filePath)
        {
            if (filePath.Contains(":") || filePath.Contains(";"))
            {
                return filePath.Replace(';', ':');
            }
            if (string.IsNullOrWhiteSpace(inputPath))
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filePath ?? string.Empty);
            }

            return Path.Combine(inputPath, filePath ?? string.Empty);

        }

        /// <summary>
        /// Main flow. It returns early, without contacting the service, when the data folder or any
        /// listed data file is missing, and config errors from ReadConfigFile propagate out. In
        /// unattended mode every question is answered yes, so ready datasets are downloaded and a
        /// new upload always follows.
        /// </summary>
        public void StartUpload()
        {

            LogMessage("GaldanexClientAPI started", true);
            LogMessage($"Root path: {ResolvedPath(inputPath)}", true);
            importConfig = ReadConfigFile();
            LogMessage($"Data path: {ResolvedPath(importConfig.DataPath)}", true);
            if (!Directory.Exists(ResolvedPath(importConfig.DataPath)))
            {
                LogMessage($"Unable to resolve Data path: {ResolvedPath(importConfig.DataPath)}", true);
                return;
            }
            LogMessage($"Write path: {ResolvedPath(importConfig.WritePath)}", true);
            if (!CheckSourceFiles())
            {
                return;
            }

            // UpdateProgress polls through this shared instance, so it must exist before
            // UpdateProgress runs.
            myprogress = new Progress();
            int readyCount = CompleteDatasets(importConfig.Username);
            RunUnattended = importConfig.RunUnattended;

            bool upload = true;

            // hasprogress starts from Progress.InProgress for this user; UpdateProgress overwrites
            // it later.
            hasprogress = myprogress.InProgress(importConfig.Username);

            string question2;
            string message;
            if (RunUnattended)
            {
                LogMessage($"Running in Unattended Mode", true);
                message = "Downloading now.";
                question2 = "Uploading new dataset.";
            }
            else
            {
                message = "Do you want to do that now?";
                question2 = "Would you like to upload a new dataset?";
            }

            // Ready datasets are offered first. Declining the download skips question2 and goes on
            // to the upload step, while accepting it and then declining question2 skips the upload
            // entirely.
            if (readyCount > 0)
            {
                string question1 = $"You have {readyCount} dataset{(readyCount == 1 ? string.Empty : "s")} ready to download. {message}";

                if (YesNo(question1)) // ask before downloading datasets
                {
                    DownloadCompleteDatasets(importConfig.Username);
                    if (!YesNo(question2))
                    {
                        upload = false;
                    }
                }
            }

            if (upload)
            {
                // When work is already running, the user may skip a new upload but still sees the
                // progress display; otherwise the upload starts without asking.
                if (InProgress(importConfig.Username))
                {
                    LogMessage("You currently have data being processed.", true);
                    if (YesNo(question2))// ask before uploading
                    {
                        BeginUpload();
                        UpdateProgress(importConfig.Username);
                    }
                    else
                    {
                        UpdateProgress(importConfig.Username);
                    }
                }
                else
                {
                    BeginUpload();
                    UpdateProgress(importConfig.Username);
                }
            }
        }

        /// <summary>
        /// Polls the progress list for the user and redraws it in place until every item without an
        /// error is complete. Up to five fetches, one second apart, wait for a non-empty list; if
        /// every fetch is empty the method returns with hasprogress false. Once items appear, the
        /// inner loop redraws every five seconds, then DownloadCompleteDatasets saves the finished
        /// results and hasprogress is set true.
        /// </summary>
        public void UpdateProgress(string username)
        {

            mylist = new List<UserProgress>();
            bool InProgress = false;

            for (int attempt = 0; attempt < 5 && !InProgress; attempt++)//if after 5 attempts theres no active progress assume its complete
            {
                mylist = JsonConvert.DeserializeObject<List<UserProgress>>(myprogress.GetAPIProgress(username));
                if (mylist.Count() > 0)
                {
                    LogMessage("Current Progress:", true, null, false);
                    InProgress = true;

                    bool first = true;
                    bool notdone = true;
                    int errorpos = 0;

                    // Each pass draws mylist, decides from that same list whether to continue,
                    // sleeps five seconds and only then fetches the list the next pass will draw.
                    do
                    {
                        try
                        {
                            // The first pass records the row where drawing starts; later passes
                            // jump back to that row so the new list overwrites the old one.
                            if (first)
                            {
                                progresscursorposition = Console.CursorTop;
                                Console.SetCursorPosition(0, progresscursorposition);
                            }
                            else
                            {
                                filesavecursorposition = Console.CursorTop + mylist.Count();
                                Console.SetCursorPosition(0, progresscursorposition);
                            }

                            filesavecursorposition = Console.CursorTop + mylist.Count();

                            // errorpos is the row just below the error lines of the previous pass;
                            // clearing from the start row up to it blanks rows left over when the
                            // list has shrunk.
                            if (errorpos > 0)
                            {
                                for (int i = progresscursorposition; i < errorpos; i++)
                                {
                                    Console.SetCursorPosition(0, i);
                                    ClearLine();
                                }
                                Console.SetCursorPosition(0, progresscursorposition);
                            }

                            // Items without errors are drawn first and error items after them, so
                            // errors sit at the bottom of the block. For example, an item at
                            // Progress 100 that is not Complete and has no Status shows
                            // "Generating reports", while Progress 42.5 shows "42.50%"; a
                            // non-blank Status replaces either.
                            foreach (UserProgress item in mylist.Where(x => x.ErrorMessage == null))
                            {
                                string message = "";
                                ClearLine();
                                if (item.Complete)
                                {
                                    message = $"{item.DatasetName}: Ready For Download";
                                }
                                else
                                {
                                    StringBuilder sbmessage = new StringBuilder(item.DatasetName + ": ");
                                    if (!string.IsNullOrWhiteSpace(item.FileName))
                                    {
                                        sbmessage.Append(item.FileName + ": ");
                                    }
                                    if (!string.IsNullOrWhiteSpace(item.Status))
                                    {
                                        sbmessage.Append(item.Status + ": ");
                                    }
                                    else if (item.Progress >= 100)
                                    {
                                        sbmessage.Append("Generating reports");
                                    }
                                    else
                                    {
                                        sbmessage.Append($"{item.Progress:N2}%");
                                    }
                                    message = sbmessage.ToString();
                                }
                                LogMessage(message, true, null, false);
                            }

                            foreach (UserProgress item in mylist.Where(x => x.ErrorMessage != null))
                            {
                                string message = "";
                                ClearLine();
                                // An item named "Processing..." is printed without its name,
                                // giving only the error text.
                                if (item.DatasetName != "Processing...")
                                {
                                    message = $"Processing Error: {item.DatasetName} - {item.ErrorMessage}";
                                }
                                else
                                {
                                    message = $"Processing Error: {item.ErrorMessage}";
                                }

                                LogMessage(message, true, null, false);
                            }

                            // Row just after the last error line, so the next pass knows how far
                            // to clear.
                            errorpos = Console.CursorTop;

                            // Adds one blank line for each dataset counted in completecount.
                            for (int i = 0; i < completecount; i++)
                            {
                                LogMessage($"                                 ", true, null, false);
                            }

                            // Keeps polling while any item without an error is unfinished, meaning
                            // Progress is below 100 or is at 100 but not yet Complete. Items with
                            // an ErrorMessage never hold the loop open, so a list made only of
                            // errors ends it after one pass.
                            notdone = mylist.Any(x => x.ErrorMessage == null && (x.Progress < 100 || (x.Progress >= 100 && !x.Complete)));

                            Thread.Sleep(5000);

                            LogMessage($"                              ", true, null, false);

                            mylist = JsonConvert.DeserializeObject<List<UserProgress>>(myprogress.GetAPIProgress(username));
                            first = false;
                        }
                        catch (Exception ex)
                        {
                            LogMessage("Connection Lost ", true, ex);
                            Thread.Sleep(5000);
                        }
                    } while (notdone);

                    // Reached only when no item without an error is pending, so the finished
                    // results are saved straight away.
                    DownloadCompleteDatasets(username);
                    hasprogress = true;
                    return;
                }

                hasprogress = false;
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Blanks the current console row by writing 130 spaces and then moving back to the start
        /// of that row; the text goes to the console only because logtofile is false.
        /// </summary>
        public void ClearLine()
        {
            int cursorTop = Console.CursorTop;
            LogMessage(new string(' ', 130), true, null, false);
            Console.SetCursorPosition(0, cursorTop);
        }

        /// <summary>
        /// This helper and CompleteDatasets each use a fresh Progress, so they work before
        /// StartUpload has created myprogress.
        /// </summary>
        public bool InProgress(string username)
        {
            Progress myprogress = new Progress();
            return myprogress.InProgress(username);
        }

        public int CompleteDatasets(string username)
        {
            Progress myprogress = new Progress();
            return myprogress.GetComplete(username);
        }

        /// <summary>
        /// Builds the zip and posts it, blocking until the async upload finishes. When a listed
        /// file is missing, CreateZipFile returns null and records missingfile, and this method
        /// waits for Enter instead of uploading. Failures are logged to the console and the file,
        /// then rethrown to the caller.
        /// </summary>
        public void BeginUpload()
        {
            try
            {
                Stream zipstream = CreateZipFile();
                if (string.IsNullOrEmpty(missingfile))
                {
                    UploadData(zipstream).Wait();
                }
                else
                {
                    Console.ReadLine();
                }
            }
            catch (Exception ex)
            {
                LogMessage("Fatal error occured. Please see log file for full details.", true, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Loads the XML config and rejects it at the first missing required value, checked in this
        /// order: service address, username, password, data file list, reports. Each rejection goes
        /// through CreateException, so it is reported to Progress under the current progressId
        /// before being thrown. A file that can't be opened or parsed is logged and rethrown.
        /// </summary>
        private ImportConfig ReadConfigFile()
        {
            LogMessage($"Attempting to load config file from {pathToGaldanexConfig}.", true);

            ImportConfig importConfig = null;
            try
            {
                using (TextReader reader = File.OpenText(pathToGaldanexConfig))
                {
                    var serializer = new XmlSerializer(typeof(ImportConfig));
                    importConfig = (ImportConfig)serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                LogMessage("Error reading config file", true, ex);
                throw ex;
            }

            Exception error = null;

            if (string.IsNullOrWhiteSpace(importConfig.ServiceAddress))
            {
                error = CreateException("Service Address not set");
                LogMessage(error.Message, true, error);
                throw error;
            }
            if (string.IsNullOrWhiteSpace(importConfig.Username))
            {
                error = CreateException("Username not set");
                LogMessage(error.Message, true, error);
                throw error;
            }
            if (string.IsNullOrWhiteSpace(importConfig.Password))
            {
                error = CreateException("Password not set");
                LogMessage(error.Message, true, error);
                throw error;
            }
            if (importConfig.DatasetFileList == null || importConfig.DatasetFileList.Count == 0)
            {
                error = CreateException("No data files found");
                LogMessage(error.Message, true, error);
                throw error;
            }
            if (importConfig.Reports == null || importConfig.Reports.Count == 0)
            {
                error = CreateException("No reports specified");
                LogMessage(error.Message, true, error);
                throw error;
            }
            totalreportcount = importConfig.Reports.Count();
            LogMessage("Config file loaded successfully.", true);
            return importConfig;
        }

        /// <summary>
        /// Registers a progress id, then posts the zip as multipart form data. CreateZipFile must
        /// run first, because the header's totalrowcount comes from it and zipstream must start at
        /// position 0.
        /// </summary>
        private async Task UploadData(Stream zipstream)
        {
            Progress myprogress = new Progress();
            // ClearOldProgress runs before NewProgress; the returned id becomes progressId, which
            // CreateException uses from here on.
            myprogress.ClearOldProgress();
            progressId = myprogress.NewProgress(importConfig.Username);

            using (MultipartFormDataContent formData = new MultipartFormDataContent())
            {
                HttpContent fileStreamContent = new StreamContent(zipstream);
                // A two-hour timeout covers the whole post; HttpClient accepts a Timeout change
                // only before it sends its first request.
                httpClient.Timeout = new TimeSpan(2, 0, 0);
                fileStreamContent.Headers.Add("Content-Type", "application/zip");
                // The zip travels in the form field "GaldanexData" under the file name
                // "GaldanexData.zip".
                formData.Add(fileStreamContent, "GaldanexData", "GaldanexData.zip");

                // The upload parameters travel as colon-separated fields inside a Basic
                // credential: username, password, background flag, progress id, write path, email
                // flag, total rows and report count. Colons in the write path become ';' so they
                // don't split fields; for example "D:\Out" is sent as "D;\Out".
                byte[] bytes = Encoding.UTF8.GetBytes($"{importConfig.Username}:{importConfig.Password}:{UseBackground}:{progressId}:{WritePath.Replace(':', ';')}:{importConfig.EmailReport}:{totalrowcount}:{totalreportcount}");
                string base64Header = Convert.ToBase64String(bytes);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", base64Header);

                LogMessage("Calling API...", true);

                try
                {
                    // The post is awaited with a blocking Wait, so a timeout or network error
                    // surfaces here as an AggregateException and lands in the catch below.
                    Task<HttpResponseMessage> asyncResponse = httpClient.PostAsync(importConfig.ServiceAddress, formData);
                    asyncResponse.Wait();

                    // When background mode is off, the response body is itself a zip of results;
                    // it is extracted into WritePath, overwriting files with the same name.
                    if (!UseBackground)
                    {

                        LogMessage("API response: " + asyncResponse.Result.StatusCode.ToString(), true);

                        if (asyncResponse.Result.IsSuccessStatusCode)
                        {
                            var result = await asyncResponse.Result.Content.ReadAsStreamAsync();
                            using (ZipFile z = ZipFile.Read(result))
                            {
                                z.ExtractAll(WritePath, ExtractExistingFileAction.OverwriteSilently);
                                if (hasprogress) { Console.WriteLine($"{importConfig.DatasetName} files saved to {WritePath}"); }
                                //look for the log entry file and output to log if present

                                var errorLog = z.Entries.SingleOrDefault(q => q.FileName.ToLower().Contains("goorooapiloggooroo"));
                                // SingleOrDefault throws if more than one entry matches. The entry
                                // is unpacked into memory, its first line is skipped as a header,
                                // and every other non-blank line goes to the log file but not the
                                // console.
                                if (errorLog != null)
                                {
                                    using (var ms = new MemoryStream())
                                    {
                                        errorLog.Extract(ms);
                                        ms.Position = 0;
                                        using (StreamReader sReader = new StreamReader(ms))
                                        {
                                            bool header = true;
                                            while (true)
                                            {
                                                string currentLine = sReader.ReadLine();
                                                if (currentLine == null) break;

                                                if (!header)
                                                {
                                                    if (!string.IsNullOrWhiteSpace(currentLine))
                                                    {
                                                        LogMessage("API Log: " + currentLine, false);
                                                    }
                                                }

                                                header = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // In background mode only the status code is checked. A failure status is
                        // reported through CreateException and thrown; success hands over to
                        // UpdateProgress, which polls until the work finishes and then downloads
                        // the results.
                        if (!asyncResponse.Result.IsSuccessStatusCode)
                        {
                            throw CreateException("API response: " + asyncResponse.Result.StatusCode.ToString());
                        }
                        LogMessage("Processing file in the background; you will be notified when it is complete.", true);
                        UpdateProgress(importConfig.Username);
                    }
                }
                catch (Exception ex)
                {
                    // Every failure, including the status exception above and errors raised inside
                    // UpdateProgress, is logged and rethrown to BeginUpload, which logs it again.
                    LogMessage("Error calling API. Please see log file for full details.", true, ex);
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Fetches every completed dataset for the user, writes each result zip under its
        /// ClientPath, extracts it there and deletes the zip. Ids that were saved, or that the user
        /// chose not to keep for later, are collected and sent together to DownloadComplete at the
        /// end. An exception partway through therefore reports none of them.
        /// </summary>
        private void DownloadCompleteDatasets(string username)
        {
            Progress myprogress = new Progress();
            List<UserProgress> mylist = JsonConvert.DeserializeObject<List<UserProgress>>(myprogress.GetCompleteList(username));

            byte[] fileBytes;
            List<int> success = new List<int>();

            int totalFile = mylist.Count;
            int downloadCount = 1;

            foreach (var prog in mylist)
            {
                LogMessage($"Downloading job {prog.DatasetName} - {downloadCount} of {totalFile}", true);
                downloadCount++;

                string endpath = ResolvedPath(prog.ClientPath);
                fileBytes = myprogress.GetFile(prog.Id);
                string fullpath = Path.Combine(endpath, "GaldanexData.zip");
                // save starts false when no file came back, so that dataset ends up at the
                // save-for-later question below.
                bool save = fileBytes != null;
                if (fileBytes != null)
                {
                    // A folder that can't be created also turns save off.
                    if (!Directory.Exists(endpath))
                    {
                        try
                        {
                            Directory.CreateDirectory(endpath);
                        }
                        catch
                        {
                            save = false;
                        }
                    }
                    if (save)
                    {
                        // File.OpenWrite does not truncate an existing file, so a longer zip left
                        // here would keep its trailing bytes; deleting it first keeps the written
                        // archive intact.
                        if (File.Exists(fullpath))
                        {
                            File.Delete(fullpath);
                        }

                        FileStream stream = File.OpenWrite(fullpath);
                        stream.Write(fileBytes, 0, fileBytes.Length);
                        stream.Flush();
                        stream.Position = 0;
                        stream.Close();
                        stream.Dispose();

                        using (ZipFile z = ZipFile.Read(fullpath))
                        {
                            z.ExtractAll(endpath, ExtractExistingFileAction.OverwriteSilently);
                            //look for the log entry file and output to log if present
                            var errorLog = z.Entries.SingleOrDefault(q => q.FileName.ToLower().Contains("goorooapiloggooroo"));
                            // Log entry handling matches UploadData: the header line is skipped
                            // and every other non-blank line is written to the log file only.
                            if (errorLog != null)
                            {
                                using (var ms = new MemoryStream())
                                {
                                    errorLog.Extract(ms);
                                    ms.Position = 0;
                                    using (StreamReader sReader = new StreamReader(ms))
                                    {
                                        bool header = true;
                                        while (true)
                                        {
                                            string currentLine = sReader.ReadLine();
                                            if (currentLine == null) break;

                                            if (!header)
                                            {
                                                if (!string.IsNullOrWhiteSpace(currentLine))
                                                {
                                                    LogMessage("API Log: " + currentLine, false);
                                                }
                                            }

                                            header = false;
                                        }
                                    }
                                }
                            }
                        }
                        // The downloaded zip is removed once extracted, leaving only its contents
                        // in endpath.
                        File.Delete(fullpath);
                    }
                }
                completecount++;
                // Moves the cursor down before each message. For the first dataset filecursor is 1
                // and completecount is 1, so the cursor moves down two rows; for the second it
                // moves down five (3 + 2).
                Console.SetCursorPosition(0, Console.CursorTop + filecursor + completecount);
                if (save)
                {
                    success.Add(prog.Id);
                    LogMessage("Files Saved: " + endpath, true);
                }
                else
                {
                    LogMessage("File Location doesn't exist could not save to: " + endpath, true);
                    // Unattended mode is switched off just for this question so YesNo reads a real
                    // answer, and the saved value is restored afterwards. Answering yes leaves the
                    // id out of the list sent to DownloadComplete; any other answer includes the
                    // id even though nothing was saved.
                    bool cache = RunUnattended;
                    RunUnattended = false;
                    if (YesNo("Do you want to save for Later?"))
                    {
                        //do nothing
                    }
                    else
                    {
                        success.Add(prog.Id);
                    }
                    RunUnattended = cache;
                }

                filecursor++;
                filecursor++;
            }
            // Called once, after the loop, with every id collected in success.
            myprogress.DownloadComplete(username, success.ToArray());
        }

        /// <summary>
        /// Returns false at the first listed data file not found under DataPath. The date settings
        /// file is optional, so its absence is only logged.
        /// </summary>
        private bool CheckSourceFiles()
        {
            foreach (DataSetFile cur in importConfig.DatasetFileList)
            {
                // When DataPath contains ':' or ';', ResolvedPath returns the combined path as
                // absolute instead of joining it to inputPath.
                string curPath = ResolvedPath(Path.Combine(importConfig.DataPath,cur.Filename));
                if (!File.Exists(curPath))
                {
                    LogMessage($"Unable to resolve Data file: {curPath}", true);
                    return false;
                }
            }
            string dateSettingsPath = ResolvedPath(Path.Combine(importConfig.DataPath, galdanexDateSettings));
            if (!File.Exists(dateSettingsPath))
            {
                LogMessage($"Date settings file NOT found: { dateSettingsPath}", true);
            }
            else
            {
                LogMessage($"Date settings file found: {dateSettingsPath}", true);
            }
            return true;
        }

        /// <summary>
        /// Builds the upload archive in memory. Each listed data file is cleaned of blank lines and
        /// counted before it is added, followed by the config file and, when present, the date
        /// settings file. Returns the stream rewound to 0, or null with missingfile set when a
        /// listed file is absent. The cleaning step rewrites the source files on disk.
        /// </summary>
        private Stream CreateZipFile()
        {
            LogMessage("Creating Zip Archive Stream", true);

            //check if temp zip exists
            string zipPath = ResolvedPath("GaldanexTempData.zip");
            // Any GaldanexTempData.zip left in the root folder is deleted; the archive below
            // carries that name but is saved only to memoryStream.
            if (File.Exists(zipPath))
            {
                File.Delete(zipPath);
            }

            //Create memory Stream
            MemoryStream memoryStream = new MemoryStream();

            bool success = true;
            using (ZipFile zip = new ZipFile(zipPath))
            {
                foreach (DataSetFile cur in importConfig.DatasetFileList)
                {
                    string curPath = ResolvedPath(Path.Combine(importConfig.DataPath, cur.Filename));
                    if (File.Exists(curPath))
                    {
                        // The file is cleaned before it is counted and added, so the count and the
                        // zipped copy both reflect the cleaned file.
                        RemoveEmptyLines(curPath);
                        GetRowCount(curPath);
                        zip.AddFile(curPath);
                    }
                    else
                    {
                        // break stops at the first missing file, and nothing is saved to the
                        // stream in that case.
                        success = false;
                        missingfile = cur.Filename;
                        break;
                    }
                }

                if (success)
                {
                    zip.AddFile(pathToGaldanexConfig);
                    string dateSettingsPath = ResolvedPath(Path.Combine(importConfig.DataPath, galdanexDateSettings));
                    if (File.Exists(dateSettingsPath))
                    {
                        zip.AddFile(dateSettingsPath);
                    }
                    zip.Save(memoryStream);
                }
            }

            if (success)
            {
                // The logged count covers the data files only; the config and date settings files
                // are not included.
                LogMessage($"{importConfig.DatasetFileList.Count} file(s) added to archive", true);
                // Rewound so StreamContent sends the archive from its first byte.
                memoryStream.Position = 0; //set the Position to 0 again
                return memoryStream;
            }
            else
            {
                LogMessage($"Could not create zip file. '{missingfile}' is missing.", true);
                return null;
            }
        }

        /// <summary>
        /// Rewrites the file in place, dropping every line that is blank once its commas are
        /// removed; for example ",,," and " , " are dropped and "a,," stays.
        /// </summary>
        private void RemoveEmptyLines(string filePath)
        {
            IEnumerable<string> validLines = File.ReadAllLines(filePath).Where(arg => !string.IsNullOrWhiteSpace(arg.Replace(",", "")));
            File.WriteAllLines(filePath, validLines);
        }

        /// <summary>
        /// Counts lines from the top until end of file or the first line that is empty once its
        /// commas are removed. It adds the count to totalrowcount and keeps the largest per-file
        /// count in maxrowcount. On an uncleaned file with lines "a,b", ",,", "c,d" it would stop
        /// at 1; after RemoveEmptyLines the same file gives 2.
        /// </summary>
        private void GetRowCount(string filePath)
        {
            int count = 0;
            bool empty = false;
            using (TextReader reader = File.OpenText(filePath))
            {
                do
                {
                    string sourceLine = reader.ReadLine();
                    if (sourceLine == null)
                    {
                        empty = true;
                    }
                    else
                    {
                        if (sourceLine.Replace(",", "").Length == 0)
                        {
                            empty = true;
                        }
                        else
                        {
                            count++;
                        }
                    }
                } while (!empty);
            }
            totalrowcount += count;
            if (count > maxrowcount)
            {
                maxrowcount = count;
            }
        }

        /// <summary>
        /// Reports the message to Progress against the current progressId and returns a plain
        /// Exception without throwing it; the caller throws.
        /// </summary>
        private Exception CreateException(string message)
        {
            Progress myprogress = new Progress();
            myprogress.SetError(progressId, message);
            return new Exception(message);
        }

        /// <summary>
        /// Console output carries the message, plus the exception text when one is given. The log
        /// file gets an Error entry whenever there is an exception, whatever logtofile says.
        /// Otherwise it gets an Info entry unless logtofile is false, which keeps the progress
        /// display out of the log.
        /// </summary>
        private void LogMessage(string message, bool logToConsole, Exception exception = null, bool logtofile = true)
        {
            if (logToConsole)
            {
                string output = exception != null ? message + "\r\n" + exception : message;
                Console.WriteLine(output);
            }
            if (exception != null)
            {
                log.Error($"{message} - {exception}");
            }
            else
            {
                if (logtofile) log.Info(message);
            }
        }

        /// <summary>
        /// Prints the question, then returns true at once in unattended mode. Otherwise only an
        /// answer starting with Y or y counts as yes; N, any other text, an empty line or end of
        /// input (ReadLine returning null) all give false.
        /// </summary>
        private bool YesNo(string message)
        {
            Console.WriteLine(message);
            string result = "";
            if (RunUnattended)
            {
                return true;
            } // defaults to yes for unattended mode
            else
            {
                result = Console.ReadLine() ?? string.Empty;
            }
            if (result.Length > 0)
            {
                switch (result.Substring(0, 1).ToUpper())
                {
                    case "Y":
                        return true;
                    case "N":
                        return false;
                    default:
                        return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes an ImportConfig filled with placeholder values, one data file and one report, to
        /// the config path, replacing any file already there. As written it passes ReadConfigFile's
        /// required-field checks, because every checked field is non-blank and both lists hold one
        /// entry.
        /// </summary>
        public void BuildSampleConfigFile()
        {
            ImportConfig importConfig = new ImportConfig();
            importConfig.DataPath = "DataPath";
            importConfig.DatasetDescription = "DatasetDescription";
            importConfig.DatasetName = "DatasetName";
            importConfig.ExpireAfterMonths = 3;
            importConfig.GenerateSuffix = true;
            importConfig.Password = "Password";
            importConfig.ServiceAddress = "ServiceAddress";
            importConfig.Username = "Username";
            importConfig.WritePath = "WritePath";

            importConfig.DatasetFileList = new List<DataSetFile>();
            DataSetFile dataFile = new DataSetFile();
            dataFile.CreateNewRecords = true;
            dataFile.Filename = "Filename";
            dataFile.FutPriTime = 1.25F;
            dataFile.FutWaitTimes = new List<float>() { 1.1f, 1.2f, 1.4f };
            dataFile.FutWaitUnits = 'w';
            dataFile.GaldanexDataType = GaldanexDataType.GaldanexActivityBased;
            dataFile.OverwriteExistingData = true;
            dataFile.PerformanceEnd = 1;
            dataFile.PerformanceStart = 1;
            importConfig.DatasetFileList.Add(dataFile);

            importConfig.Reports = new List<Report>();
            Report report = new Report();
            report.ReportDescription = "ReportDescription";
            report.ReportName = "ReportName";
            report.ReportStyle = "ReportStyle";
            report.SetAddRate = 1;
            report.SetAddRateV = 1.1f;
            report.SetDQAddCap = 1;
            report.SetDQAddCapV = 1.1f;
            report.SetDQAddDnWL = 1;
            report.SetFutActiv = 1;
            report.SetFutRemvCap = 1;
            report.SetFutRemvCapV = 1.1f;
            report.SetGrowthCap = 1;
            report.SetGrowthCapV = 1.1f;
            report.SetKnockOns = 1;
            report.SetMaxPri = 1;
            report.SetMaxPriV = 1.1f;
            report.SetMinWL = 1;
            report.SetMinWLV = 1.1f;
            report.SetPastRemvCap = 1;
            report.SetPastRemvCapV = 1.1f;
            report.ShareReportCopyPermission = true;
            report.ShareReportDistributionList = "user1@users.example,user2@users.example";
            report.ShareReportEditPermission = true;
            importConfig.Reports.Add(report);

            try
            {
                using (StreamWriter writer = File.CreateText(pathToGaldanexConfig))
                {
                    var serializer = new XmlSerializer(typeof(ImportConfig));
                    serializer.Serialize(writer, importConfig);
                    writer.Flush();
                }
            }
            catch (Exception ex)
            {
                LogMessage("Error saving config file", true, ex);
                throw ex;
            }
            LogMessage("Config file saved successfully.", true);
        }
    }
}

// Stand-in for the data service, which cannot be had here: it is not the service, only enough of it
// for TalriVel to run. It serves the upload URL and the progress web service that
// TalriVel.APIProgress.Progress calls, keeps its state in memory, and takes any user and password.
// Start it with: dotnet run --project stubs/GaldanexServer -- --urls http://127.0.0.1:5187
using MilaTra;
using MilaTra.Models;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text;
using System.Xml.Serialization;

var records = new ConcurrentDictionary<int, Record>();
int lastId = 0;
var app = WebApplication.Create(args);

// The upload: a multipart form whose part GaldanexData is the zip, with a Basic authorization value of
// Username:Password:UseBackground:progressId:WritePath:EmailReport:totalrowcount:totalreportcount.
app.MapPost("/upload", async (HttpRequest request) =>
{
    string[] values = Encoding.UTF8.GetString(Convert.FromBase64String(request.Headers.Authorization.ToString().Substring("Basic ".Length))).Split(':');
    if (!records.TryGetValue(int.Parse(values[3]), out Record record))
    {
        return Results.NotFound();
    }
    IFormFile file = (await request.ReadFormAsync()).Files["GaldanexData"];
    using var zipData = new MemoryStream();
    await file.CopyToAsync(zipData);
    record.ClientPath = values[4].Replace(';', ':');
    record.Indicator.TotalRows = int.Parse(values[6]);
    record.Indicator.TotalReports = int.Parse(values[7]);
    if (bool.Parse(values[2]))
    {
        _ = Task.Run(() => Process(record, zipData.ToArray()));
        return Results.Ok();
    }
    Process(record, zipData.ToArray());
    return record.Results == null ? Results.Problem(record.Indicator.ExceptionMessage) : Results.File(record.Results, "application/zip");
});

// The progress web service: each call is a POST of its parameters as a form; the body is the answer.
app.MapPost("/Progress/{method}", async (string method, HttpRequest request) =>
{
    IFormCollection form = await request.ReadFormAsync();
    string username = form["username"];
    var waiting = records.Values.Where(r => r.Username == username && !r.Downloaded).OrderBy(r => r.Indicator.Id).ToList();
    switch (method)
    {
        case "NewProgress":
            var record = new Record { Username = username, Indicator = new ProgressIndicator(Interlocked.Increment(ref lastId), null) };
            records[record.Indicator.Id] = record;
            return Results.Text(record.Indicator.Id.ToString());
        case "InProgress":
            return Results.Text(waiting.Any(r => !r.Indicator.IsCompleted).ToString());
        case "GetComplete":
            return Results.Text(waiting.Count(r => r.Indicator.IsCompleted).ToString());
        case "GetAPIProgress":
            return Results.Json(waiting.Select(r => r.ToUserProgress()));
        case "GetCompleteList":
            return Results.Json(waiting.Where(r => r.Indicator.IsCompleted).Select(r => r.ToUserProgress()));
        case "GetFile":
            byte[] results = records.TryGetValue(int.Parse(form["id"]), out Record found) ? found.Results : null;
            return results == null ? Results.NoContent() : Results.File(results, "application/zip");
        case "DownloadComplete":
            foreach (string id in form["ids"])
            {
                if (records.TryGetValue(int.Parse(id), out Record done))
                {
                    done.Downloaded = true;
                }
            }
            return Results.Ok();
        case "SetError":
            if (records.TryGetValue(int.Parse(form["progressId"]), out Record failed))
            {
                failed.Indicator.UpdateError(new Exception(form["message"]));
            }
            return Results.Ok();
        case "ClearOldProgress":
            foreach (Record old in records.Values.Where(r => r.Downloaded))
            {
                records.TryRemove(old.Indicator.Id, out _);
            }
            return Results.Ok();
        default:
            return Results.NotFound();
    }
});

app.Run();

// Reads the config in the zip, counts the data rows (the lines after the header) of each data file, then
// writes the results: one CSV per report with a row per data file. An error ends the record, finished.
static void Process(Record record, byte[] zipData)
{
    var step = TimeSpan.FromSeconds(2);
    try
    {
        using var zip = new ZipArchive(new MemoryStream(zipData));
        ImportConfig config;
        using (var reader = new StreamReader(zip.Entries.First(e => e.Name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)).Open()))
        {
            config = (ImportConfig)new XmlSerializer(typeof(ImportConfig)).Deserialize(reader);
        }
        record.DatasetName = config.DatasetName;
        var rows = new StringBuilder();
        foreach (DataSetFile dataFile in config.DatasetFileList)
        {
            record.Indicator.Filename = dataFile.Filename;
            record.Indicator.Update("Counting rows");
            ZipArchiveEntry entry = zip.Entries.FirstOrDefault(e => e.Name == Path.GetFileName(dataFile.Filename))
                ?? throw new Exception($"Data file '{dataFile.Filename}' is missing from the upload.");
            using var reader = new StreamReader(entry.Open());
            int count = reader.ReadToEnd().Split('\n').Skip(1).Count(line => !string.IsNullOrWhiteSpace(line));
            rows.AppendLine($"{dataFile.Filename},{dataFile.GaldanexDataType},{count}");
            Thread.Sleep(step);
            record.Indicator.Update(null, 100.0 / config.DatasetFileList.Count);
            Thread.Sleep(step);
        }
        record.Indicator.Filename = null;
        record.Indicator.Update(null, newPercentage: 100);
        using var results = new MemoryStream();
        using (var resultZip = new ZipArchive(results, ZipArchiveMode.Create))
        {
            foreach (Report report in config.Reports)
            {
                using var writer = new StreamWriter(resultZip.CreateEntry($"{report.ReportName}.csv").Open());
                writer.Write("FileName,DataType,Rows" + Environment.NewLine + rows);
            }
        }
        Thread.Sleep(step);
        record.Results = results.ToArray();
        record.Indicator.IsCompleted = true;
    }
    catch (Exception ex)
    {
        record.Indicator.UpdateError(ex, 100, true);
    }
}

/// <summary>
/// One upload: its progress, whose it is, and its results until they are downloaded.
/// </summary>
class Record
{
    public ProgressIndicator Indicator { get; set; }
    public string Username { get; set; }
    public string DatasetName { get; set; } = "Processing...";
    public string ClientPath { get; set; }
    public byte[] Results { get; set; }
    public bool Downloaded { get; set; }

    public object ToUserProgress() => new
    {
        Indicator.Id,
        DatasetName,
        FileName = Indicator.Filename,
        Indicator.Status,
        Progress = Indicator.Percentage,
        ClientPath,
        Complete = Indicator.IsCompleted,
        ErrorMessage = Indicator.IsException ? Indicator.ExceptionMessage : null
    };
}

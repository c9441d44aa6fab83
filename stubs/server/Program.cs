// Stand-in for the app's web service (Service.asmx): answers from a JSON data file and stores what it is sent; every licence check refuses.
// Its root stands in for the maker's online test site, which is not rebuilt, with a page that says so.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

var app = WebApplication.CreateBuilder(args).Build();
string dataFile = app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
JsonObject data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
var refused = new JsonObject { ["status"] = "false", ["message"] = "The licence server refused this request." };

JsonObject Answer(string key, string dataKey) => new JsonObject { ["status"] = "true", [key] = data[dataKey]?.DeepClone() ?? new JsonArray() };

void Save() => File.WriteAllText(dataFile, data.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));

app.MapGet("/", () => Results.Content("<!DOCTYPE html><html><head><title>Test online</title></head><body><p>This page stands in for the online test site, which is not part of this project.</p></body></html>", "text/html"));

app.MapMethods("/Service.asmx/{method}", new[] { "GET", "POST" }, async (string method, HttpRequest request) =>
{
    // A POST sends its values as form data, a GET in the query.
    var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
    string query(string name) => (form != null ? form[name] : request.Query[name]).ToString();
    lock (data)
    {
        switch (method)
        {
            case "GetServerDateTime":
                // The server's clock, in India Standard Time.
                return Results.Json(new JsonObject { ["dateTime"] = DateTime.UtcNow.AddHours(5.5).ToString("M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture) });
            case "CheckTokenAndActivationCode":
            case "UpdateMacAddress":
            case "CheckStudentDeviceLicenseStatus":
                return Results.Json(refused);
            case "ChangeStudentPassword":
                var student = data["students"]?.AsArray().FirstOrDefault(s => (string)s["loginId"] == query("StudentLoginId"));
                if (student == null || (string)student["password"] != query("oldpassword"))
                    return Results.Json(new JsonObject { ["status"] = "failure", ["message"] = "The login id or the current password is wrong." });
                student["password"] = query("newpassword");
                Save();
                return Results.Json(new JsonObject { ["status"] = "success", ["message"] = "Password changed." });
            case "GetStreamAndDownloadFlags":
                return Results.Json(Answer("packages", "packageFlags"));
            case "GetPlayerParameters":
                return Results.Json(new JsonObject { ["status"] = "true", ["HDMI_VGA_Enabled"] = data["playerParameters"]?["HDMI_VGA_Enabled"]?.DeepClone(), ["Max_Screen_Size"] = data["playerParameters"]?["Max_Screen_Size"]?.DeepClone() });
            case "GetLiveStreamDetails":
                return Results.Json(Answer("liveStreams", "liveStreams"));
            case "GetScreenCaptureApps":
                return Results.Json(Answer("apps", "screenCaptureApps"));
            case "GetCompetitionRanks":
                return Results.Json(Answer("ranks", "competitionRanks"));
            case "GetOnlinePackages":
                return Results.Json(Answer("packages", "onlinePackages"));
            case "UploadTestScore":
                if (data["uploadedScores"] == null)
                    data["uploadedScores"] = new JsonArray();
                data["uploadedScores"].AsArray().Add(new JsonObject
                {
                    ["studentLoginId"] = query("StudentLoginId"), ["testId"] = query("TestID"), ["score"] = query("Score"),
                    ["testMode"] = query("TestMode"), ["testTakenDateTime"] = query("TestTakenDateTime")
                });
                Save();
                return Results.Json(new JsonObject { ["status"] = "true" });
            default:
                return Results.NotFound();
        }
    }
});

app.Run();

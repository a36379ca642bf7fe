/// <summary>
/// Stand-in for the fingerprint web service, which no machine here reaches. It takes the
/// uploader's POSTs to upload, uploadTooth and uploadFinger (query loginname) and requestFinger
/// (query access_token, receiptNo, requestId), stores the two file parts "file" and "file1" as
/// uploads/ROUTE/OWNER/data.dat and data1.dat under its current folder, where OWNER is the login
/// name or the request id, and answers JSON with "code" and "message": "200" when both files
/// arrived non-empty and the query says whom they are for, "400" with what is missing otherwise.
/// Start: dotnet FingerprintService.dll --urls http://127.0.0.1:PORT
/// </summary>
public static class FingerprintService {
    public static void Main(string[] args) {
        Microsoft.AspNetCore.Builder.WebApplication app = Microsoft.AspNetCore.Builder.WebApplication.Create(args);
        Microsoft.AspNetCore.Builder.EndpointRouteBuilderExtensions.MapPost(app, "/{route}", new Microsoft.AspNetCore.Http.RequestDelegate(Receive));
        app.Run();
    }

    private static async System.Threading.Tasks.Task Receive(Microsoft.AspNetCore.Http.HttpContext context) {
        string route = (string)context.Request.RouteValues["route"];
        Microsoft.AspNetCore.Http.IQueryCollection query = context.Request.Query;
        string[] keys;
        if (route == "requestFinger") {
            keys = new string[] { "access_token", "receiptNo", "requestId" };
        } else if (route == "upload" || route == "uploadTooth" || route == "uploadFinger") {
            keys = new string[] { "loginname" };
        } else {
            context.Response.StatusCode = 404;
            return;
        }
        System.Collections.Generic.List<string> missing = new System.Collections.Generic.List<string>();
        foreach (string key in keys) {
            if (string.IsNullOrEmpty(query[key])) {
                missing.Add(key);
            }
        }
        Microsoft.AspNetCore.Http.IFormFileCollection files = null;
        if (context.Request.HasFormContentType) {
            files = (await context.Request.ReadFormAsync()).Files;
        }
        foreach (string part in new string[] { "file", "file1" }) {
            if (files == null || files[part] == null || files[part].Length == 0) {
                missing.Add(part);
            }
        }
        object reply;
        if (missing.Count > 0) {
            reply = new { code = "400", message = "Missing: " + string.Join(", ", missing) };
        } else {
            string folder = System.IO.Path.Combine("uploads", route, System.IO.Path.GetFileName((string)query[keys[keys.Length - 1]]));
            System.IO.Directory.CreateDirectory(folder);
            using (System.IO.FileStream first = System.IO.File.Create(System.IO.Path.Combine(folder, "data.dat"))) {
                await files["file"].CopyToAsync(first);
            }
            using (System.IO.FileStream second = System.IO.File.Create(System.IO.Path.Combine(folder, "data1.dat"))) {
                await files["file1"].CopyToAsync(second);
            }
            reply = new { code = "200", message = "Stored in " + folder };
        }
        await Microsoft.AspNetCore.Http.HttpResponseJsonExtensions.WriteAsJsonAsync(context.Response, reply);
    }
}

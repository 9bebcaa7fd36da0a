/*
 * Round-trip tests for the import and export formats: cURL commands are parsed by CurlImporter and
 * written by CurlGenerator, OpenAPI documents become collections through ICollectionsService, and
 * history records become HAR through HarExporter. The OpenAPI test serves its documents from a
 * local EchoServer. The last test drives the cURL import dialog through the rendered layout and
 * checks that the parsed request lands in a new active tab. The importer and generator are plain
 * objects shared by the tests, and every test builds its own inputs.
 */
using System.Net;
using System.Net.Http;
using System.Text.Json;
using Bunit;
using MudBlazor;
using Solvelia.Components.Collections;
using Solvelia.Components.History;
using Solvelia.Components.Http.Models;
using Solvelia.Components.Services;
using HttpRequest = Solvelia.Components.Http.Models.HttpRequest;

namespace Solvelia.Tests.Collections;

public class ImportExportTests
{
    private readonly CurlImporter _importer = new();
    private readonly CurlGenerator _generator = new();

    [Fact]
    public void Curl_import_reads_quoting_continuations_data_and_forms()
    {
        // The command spans lines with backslash-newline continuations. The header value 'it'\''s'
        // closes the single quote, adds an escaped quote and reopens, so it must come back as
        // it's. The method is expected to be POST although no -X is given, because -d implies it.
        var request = _importer.ParseCurl("curl 'https://api.example/items?q=1' \\\n  -H \"Accept: application/json\" \\\n  -H 'X-Quote: it'\\''s' \\\n  -d '{\"a\": 1}'")!;
        Assert.Equal("POST", request.Method!.Method);
        Assert.Equal("https://api.example/items?q=1", request.RequestUri);
        Assert.Equal([new("Accept", "application/json"), new("X-Quote", "it's")], request.Headers);
        Assert.Equal(RequestBodyType.Raw, request.BodyType);
        Assert.Equal("{\"a\": 1}", request.RawBody);

        // -XPUT has the method glued to the flag and --url names the address explicitly. Each -F
        // makes the body multipart, an @ value is kept as the literal path text, and -u user:pw
        // must become a Basic Authorization header.
        var form = _importer.ParseCurl("curl -XPUT --url http://h/upload -F name=x -F file=@/tmp/a.txt -u user:pw")!;
        Assert.Equal("PUT", form.Method!.Method);
        Assert.Equal("http://h/upload", form.RequestUri);
        Assert.Equal(RequestBodyType.MultipartFormData, form.BodyType);
        Assert.Equal("@/tmp/a.txt", form.FormData["file"]);
        Assert.Equal("Basic dXNlcjpwdw==", form.Headers.Single(h => h.Key == "Authorization").Value);

        // With no flags at all the method falls back to GET.
        Assert.Equal("GET", _importer.ParseCurl("curl http://h/")!.Method!.Method);
        // A command that does not start with curl, or that has an unterminated quote, yields null
        // instead of a partial request.
        Assert.Null(_importer.ParseCurl("wget http://h/"));
        Assert.Null(_importer.ParseCurl("curl 'http://h/"));
    }

    [Theory]
    [InlineData(RequestBodyType.Raw)]
    [InlineData(RequestBodyType.FormData)]
    [InlineData(RequestBodyType.MultipartFormData)]
    [InlineData(RequestBodyType.Binary)]
    public void An_exported_command_imports_back_to_the_same_request(RequestBodyType bodyType)
    {
        // The request fills the fields of every body type, but only the ones for bodyType are
        // compared after the round trip. The space and quotes in the URI, the mixed quotes in the
        // header and the apostrophe and newlines in the raw body test the generator's escaping.
        var request = new HttpRequest
        {
            Method = HttpMethod.Patch,
            RequestUri = "https://api.example/a b?x='y'",
            Headers = [new("Content-Type", "application/json"), new("X-Note", "it's \"quoted\"")],
            BodyType = bodyType,
            RawBody = "{\n  \"name\": \"O'Brien\"\n}",
            FormData = new() { ["k"] = "v w", ["n"] = "1" },
            BinaryFilePath = "/tmp/data.bin",
        };

        // Generation and parsing must be inverses: the cURL text fed back through the importer has
        // to rebuild the method, URI, headers and body.
        var back = _importer.ParseCurl(_generator.GenerateCurl(request))!;

        Assert.Equal(request.Method, back.Method);
        Assert.Equal(request.RequestUri, back.RequestUri);
        Assert.Equal(request.Headers, back.Headers);
        Assert.Equal(bodyType, back.BodyType);
        if (bodyType == RequestBodyType.Raw)
            Assert.Equal(request.RawBody, back.RawBody);
        if (bodyType is RequestBodyType.FormData or RequestBodyType.MultipartFormData)
            Assert.Equal(request.FormData, back.FormData);
        if (bodyType == RequestBodyType.Binary)
            Assert.Equal(request.BinaryFilePath, back.BinaryFilePath);
    }

    [Fact]
    public async Task OpenApi_documents_of_both_versions_and_yaml_become_collections()
    {
        await using var ctx = new SolveliaTestContext();
        // The v2 JSON document is served from /v2.json and the v3 YAML document from /v3.yaml,
        // both answered as plain text by the echo server.
        await using var server = await EchoServer.StartAsync(new()
        {
            ["/v2.json"] = """{"swagger":"2.0","info":{"title":"Pets","version":"1"},"host":"pets.example","basePath":"/api","schemes":["https"],"paths":{"/pets":{"get":{"responses":{"200":{"description":"ok"}}},"post":{"responses":{"200":{"description":"ok"}}}}}}""",
            ["/v3.yaml"] = "openapi: 3.0.1\ninfo:\n  title: Notes\n  version: '1'\npaths:\n  /notes:\n    put:\n      responses:\n        '200':\n          description: ok\n",
        });
        var service = ctx.Get<ICollectionsService>();

        var pets = await service.ImportFromOpenApiSpec(server.BaseUrl + "/v2.json");
        Assert.Equal("Pets", pets.Name);
        // The Swagger 2.0 URL is built from schemes, host, basePath and path: https + pets.example
        // + /api + /pets. Order() is applied because only the set of requests is checked, not
        // their order.
        Assert.Equal(["GET https://pets.example/api/pets", "POST https://pets.example/api/pets"], pets.Requests.Select(r => $"{r.Method} {r.RequestUri}").Order());

        var notes = await service.ImportFromOpenApiSpec(server.BaseUrl + "/v3.yaml");
        // The v3 document declares no servers, so the request URL is expected to start from the
        // address the document was fetched from, giving BaseUrl + /notes.
        Assert.Equal("PUT " + server.BaseUrl + "/notes", notes.Requests.Select(r => $"{r.Method} {r.RequestUri}").Single());

        // Importing returns a collection without adding it to the stored collections.
        Assert.Empty(service.GetCollections());
        // FreePort gives a port nobody listens on, so fetching the spec fails and the import must
        // throw.
        await Assert.ThrowsAnyAsync<Exception>(() => service.ImportFromOpenApiSpec($"http://127.0.0.1:{EchoServer.FreePort()}/missing.json"));
    }

    [Fact]
    public void Har_entries_hold_request_response_query_and_post_data_with_or_without_a_stored_request()
    {
        // Response data for the first HAR entry; the values 42 ms duration and 30 ms wait are
        // checked back in the output below.
        var response = new RequestResult
        {
            HttpStatusCode = HttpStatusCode.Created,
            Duration = TimeSpan.FromMilliseconds(42),
            Headers = new() { ["Content-Type"] = "application/json" },
            ActualRequestHeaders = [new("X-Sent", "1")],
            ResponseText = "{}",
            Timeline = new RequestTimeline { WaitingForResponse = TimeSpan.FromMilliseconds(30), ContentDownload = TimeSpan.FromMilliseconds(2) },
        };
        var withRequest = new HistoryRecord
        {
            StatusCode = HttpStatusCode.Created,
            Request = new HttpRequest { Method = HttpMethod.Post, RequestUri = "http://h/a?x=1&y=2", BodyType = RequestBodyType.FormData, FormData = new() { ["k"] = "v" } },
            Response = response,
        };
        // This record has no stored Request, so its method and URI come only from the record's own
        // HttpMethod and RequestUri fields.
        var withoutRequest = new HistoryRecord { HttpMethod = HttpMethod.Delete, RequestUri = "http://h/b", StatusCode = HttpStatusCode.NoContent, Response = new RequestResult() };

        var log = JsonDocument.Parse(new HarExporter().GenerateHar([withRequest, withoutRequest])).RootElement.GetProperty("log");

        Assert.Equal("1.2", log.GetProperty("version").GetString());
        var first = log.GetProperty("entries")[0];
        // The entry time is the response Duration in milliseconds, 42 here.
        Assert.Equal(42, first.GetProperty("time").GetDouble());
        Assert.Equal("POST", first.GetProperty("request").GetProperty("method").GetString());
        Assert.Equal(["x=1", "y=2"], first.GetProperty("request").GetProperty("queryString").EnumerateArray().Select(q => q.GetProperty("name").GetString() + "=" + q.GetProperty("value").GetString()));
        Assert.Equal("k=v", first.GetProperty("request").GetProperty("postData").GetProperty("text").GetString());
        // Request headers are taken from the response's ActualRequestHeaders, since the stored
        // request has none of its own.
        Assert.Equal("X-Sent", first.GetProperty("request").GetProperty("headers")[0].GetProperty("name").GetString());
        Assert.Equal(201, first.GetProperty("response").GetProperty("status").GetInt32());
        Assert.Equal("application/json", first.GetProperty("response").GetProperty("content").GetProperty("mimeType").GetString());
        // timings.wait comes from the timeline's WaitingForResponse, 30 ms.
        Assert.Equal(30, first.GetProperty("timings").GetProperty("wait").GetDouble());

        var second = log.GetProperty("entries")[1];
        Assert.Equal("DELETE", second.GetProperty("request").GetProperty("method").GetString());
        Assert.Equal("http://h/b", second.GetProperty("request").GetProperty("url").GetString());
        // Without a stored request there is no body, so postData is written as JSON null rather
        // than left out.
        Assert.Equal(JsonValueKind.Null, second.GetProperty("request").GetProperty("postData").ValueKind);
    }

    [Fact]
    public async Task A_curl_command_imported_from_the_tools_menu_is_previewed_and_opens_in_a_new_tab()
    {
        await using var ctx = new SolveliaTestContext();
        var dialogs = ctx.RenderLayout();

        // The dialog opens from the Tools > cURL menu. The command is entered, Preview parses it
        // and Import opens it.
        SolveliaTestContext.ClickMenu(dialogs, "Tools", "cURL", "Import request from cURL");
        dialogs.WaitForAssertion(() => dialogs.Find(".mud-dialog textarea").Change("curl -X DELETE http://h/items/1"));
        dialogs.WaitForAssertion(() => dialogs.FindAll(".mud-dialog-actions button").Single(b => b.TextContent.Contains("Preview")).Click());
        dialogs.WaitForAssertion(() => dialogs.FindAll(".mud-dialog-actions button").Single(b => b.TextContent.Contains("Import")).Click());

        var state = ctx.Get<Solvelia.Components.SolveliaAppState>();
        // Import is asynchronous, so the test polls until the active tab carries the imported URI.
        await SolveliaTestContext.WaitUntil(() => state.Active?.Request.RequestUri == "http://h/items/1");
        Assert.Equal("DELETE", state.Active!.Request.Method!.Method);
    }
}

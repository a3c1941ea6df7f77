// Stand-in for three servers the client talks to, over one data folder given on the command line:
// - the sign hub (SignalR at /signhub): root certificates from rootcerts/ (version in
//   rootcert-version.txt), requests/<code>.json, results stored under completed/; it never hands
//   out a licence file;
// - an RFC 3161 time-stamp authority at /tsa, with a key made at start;
// - the update server at /api/quasano/updates/check and /api/quasano/updates/package.zip, built
//   from updates/version.txt and the files under updates/files/.
// Usage: dotnet SignHub.dll --urls http://127.0.0.1:PORT --data DATA_FOLDER
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;

var builder = WebApplication.CreateBuilder(args);
var data = Path.GetFullPath(builder.Configuration["data"] ?? "hub-data");
builder.Services.AddSingleton(new HubData(data));
builder.Services.AddSignalR(o => o.MaximumReceiveMessageSize = 64 * 1024 * 1024);
var app = builder.Build();
app.MapHub<SignHub>("/signhub");

var authority = new TimeStampAuthority();
app.MapPost("/tsa", async (HttpRequest request) =>
{
    using var body = new MemoryStream();
    await request.Body.CopyToAsync(body);
    return Results.Bytes(authority.Answer(body.ToArray()), "application/timestamp-reply");
});

var updates = Path.Combine(data, "updates");
app.MapGet("/api/quasano/updates/check", (HttpRequest request) =>
{
    var files = Path.Combine(updates, "files");
    var versionFile = Path.Combine(updates, "version.txt");
    var list = Directory.Exists(files)
        ? Directory.GetFiles(files, "*", SearchOption.AllDirectories).Select(path => new
        {
            FileName = Path.GetFileName(path),
            RelativePath = Path.GetRelativePath(files, path),
            FileHash = Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(path))),
            FileSize = new FileInfo(path).Length,
            Type = Path.GetExtension(path).ToLowerInvariant() switch
            {
                ".exe" => "Executable",
                ".dll" => "Library",
                ".json" or ".xml" or ".config" => "Configuration",
                ".png" or ".ico" => "Resource",
                _ => "Other"
            }
        }).ToList()
        : [];
    return Results.Json(new
    {
        Version = File.Exists(versionFile) ? File.ReadAllText(versionFile).Trim() : "0.0.0.0",
        DownloadUrl = $"{request.Scheme}://{request.Host}/api/quasano/updates/package.zip",
        ReleaseNotes = File.Exists(Path.Combine(updates, "notes.txt")) ? File.ReadAllText(Path.Combine(updates, "notes.txt")) : "",
        PackageSize = list.Sum(f => f.FileSize),
        HasUpdate = list.Count > 0,
        Files = list
    });
});
app.MapGet("/api/quasano/updates/package.zip", () =>
{
    var zip = new MemoryStream();
    using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        foreach (var path in Directory.GetFiles(Path.Combine(updates, "files"), "*", SearchOption.AllDirectories))
            archive.CreateEntryFromFile(path, Path.GetRelativePath(Path.Combine(updates, "files"), path).Replace('\\', '/'));
    return Results.Bytes(zip.ToArray(), "application/zip");
});

app.Run();

record HubData(string Folder);

class SignHub(HubData data, ILogger<SignHub> logger) : Hub
{
    private static readonly JsonSerializerOptions Plain = new() { PropertyNamingPolicy = null };

    public Task GetRootCertificateVersion()
    {
        var file = Path.Combine(data.Folder, "rootcert-version.txt");
        return Clients.Caller.SendAsync("CheckVersionNumber", File.Exists(file) ? File.ReadAllText(file).Trim() : "1");
    }

    public async Task UpdateRootCertificate()
    {
        var folder = Path.Combine(data.Folder, "rootcerts");
        if (Directory.Exists(folder))
            foreach (var path in Directory.GetFiles(folder).Order())
                await Clients.Caller.SendAsync("ReceiveRootCertificate", JsonSerializer.Serialize(
                    new { FileName = Path.GetFileName(path), FileBase64 = Convert.ToBase64String(File.ReadAllBytes(path)) }, Plain));
        await Clients.Caller.SendAsync("AllRootCertificatesSent");
    }

    /// <summary>A licence server stand-in always refuses: the answer is empty.</summary>
    public Task GetLicenceFile() => Clients.Caller.SendAsync("SetLicenceFile", "");

    public Task GetSignParameter(string digitKey)
    {
        var file = Path.Combine(data.Folder, "requests", Path.GetFileName(digitKey) + ".json");
        var answer = File.Exists(file)
            ? new JsonObject { ["Success"] = true, ["Message"] = "İmza isteği bulundu", ["Data"] = JsonNode.Parse(File.ReadAllText(file)) }
            : new JsonObject { ["Success"] = false, ["Message"] = $"İmza isteği bulunamadı: {digitKey}" };
        return Clients.Caller.SendAsync("SetSignParameter", answer.ToJsonString());
    }

    public Task CompleteSignatureAsync(string json)
    {
        var folder = Directory.CreateDirectory(Path.Combine(data.Folder, "completed")).FullName;
        var key = JsonNode.Parse(json)?["Data"]?["DigitKey"]?.GetValue<string>() ?? "unknown";
        var path = Path.Combine(folder, $"{Path.GetFileName(key)}_{DateTime.UtcNow:yyyyMMddHHmmssfff}.json");
        File.WriteAllText(path, json);
        logger.LogInformation("Signature result stored in {Path}", path);
        return Clients.Caller.SendAsync("SignatureCompleted", JsonSerializer.Serialize(new { Success = true, Message = "İmza sonucu alındı" }, Plain));
    }
}

/// <summary>RFC 3161 time-stamp authority with a key and certificate made at start.</summary>
class TimeStampAuthority
{
    private readonly TimeStampTokenGenerator _generator;
    private long _serial;

    public TimeStampAuthority()
    {
        var keys = GeneratorUtilities.GetKeyPairGenerator("RSA");
        keys.Init(new Org.BouncyCastle.Crypto.KeyGenerationParameters(new SecureRandom(), 2048));
        var pair = keys.GenerateKeyPair();
        var name = new X509Name("CN=SignHub Time-Stamp Authority");
        var certificate = new X509V3CertificateGenerator();
        certificate.SetSerialNumber(BigInteger.One);
        certificate.SetIssuerDN(name);
        certificate.SetSubjectDN(name);
        certificate.SetNotBefore(DateTime.UtcNow.AddDays(-1));
        certificate.SetNotAfter(DateTime.UtcNow.AddYears(5));
        certificate.SetPublicKey(pair.Public);
        certificate.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.id_kp_timeStamping));
        var cert = certificate.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private));
        _generator = new TimeStampTokenGenerator(pair.Private, cert, TspAlgorithms.Sha256, "1.3.6.1.4.1.99999.1");
        _generator.SetCertificates(CollectionUtilities.CreateStore(new[] { cert }));
    }

    public byte[] Answer(byte[] query)
    {
        var request = new TimeStampRequest(query);
        var response = new TimeStampResponseGenerator(_generator, TspAlgorithms.Allowed)
            .Generate(request, BigInteger.ValueOf(Interlocked.Increment(ref _serial)), DateTime.UtcNow);
        return response.GetEncoded();
    }
}

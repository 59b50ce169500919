// STAND-IN for the central server (N-central, the tunnel code's "Jetty server"), which cannot be had
// here. It is not part of the product: it speaks the tunnel's frame format over HTTPS on localhost and
// relays each session to one TCP address, so that the client can be run end to end.
//
//   dotnet run --project stubs -- --target HOST:PORT [--files FOLDER] [--port 443]
//                                 [--cert stubs/localhost.pem --key stubs/localhost.key]
//
// POST (any path): the body is one frame; the answer carries zero or more frames back to back.
// A frame: method, sequence, data length (big-endian ints), the complete session UUID zero-padded
// to 120 bytes (ISO-8859-1), then the data.
//   REGISTER            answered with CREATE_SESSION
//   OPEN                connects to the target; what it sends comes back as APPLICATION frames
//                       numbered from 0, its close as CLOSE_SESSION
//   APPLICATION         written to the target
//   CLOSE_SESSION       closes that session's target connection
//   CLOSE_ALL_SESSIONS  closes all the client's target connections
//   NOOP                answered with the client's waiting frames, after waiting up to 2 s for one
// GET /NAME serves NAME from the files folder (the upgrade's installer).
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;

Dictionary<string, string> options = new();
for (int i = 0; i + 1 < args.Length; i += 2)
{
    options[args[i]] = args[i + 1];
}
string stubsFolder = Path.Combine(AppContext.BaseDirectory, "../../..");
string[] target = options["--target"].Split(':');
int port = int.Parse(options.GetValueOrDefault("--port", "443"));
X509Certificate2 certificate = X509Certificate2.CreateFromPemFile(
    options.GetValueOrDefault("--cert", Path.Combine(stubsFolder, "localhost.pem")),
    options.GetValueOrDefault("--key", Path.Combine(stubsFolder, "localhost.key")));

WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenLocalhost(port, listen => listen.UseHttps(certificate)));
WebApplication app = builder.Build();
Relay relay = new(target[0], int.Parse(target[1]));

string files = Path.GetFullPath(options.GetValueOrDefault("--files", "."));
app.MapGet("/{name}", (string name) =>
{
    string file = Path.Combine(files, Path.GetFileName(name));
    Console.WriteLine($"GET {name}: {(File.Exists(file) ? "served" : "not found")}");
    return File.Exists(file) ? Results.File(file, "application/octet-stream") : Results.NotFound();
});
app.MapPost("/{**path}", async (HttpContext context) =>
{
    MemoryStream body = new();
    await context.Request.Body.CopyToAsync(body);
    byte[] answer = await relay.Receive(Frame.Read(body.ToArray()));
    context.Response.ContentType = "application/octet-stream";
    await context.Response.Body.WriteAsync(answer);
});
Console.WriteLine($"Stand-in server on https://localhost:{port}/, relaying to {target[0]}:{target[1]}, serving {files}");
app.Run();

record Frame(int Method, int Sequence, string Uuid, byte[] Data)
{
    public const int OPEN = 0, APPLICATION = 1, CLOSE_SESSION = 2, NOOP = 3, REGISTER = 4, CREATE_SESSION = 5, CLOSE_ALL_SESSIONS = 11;
    const int HeaderSize = 132, UuidOffset = 12;

    public static Frame Read(byte[] b)
    {
        int length = BigEndian(b, 8);
        int uuidEnd = Array.IndexOf(b, (byte)0, UuidOffset, HeaderSize - UuidOffset);
        string uuid = Encoding.Latin1.GetString(b, UuidOffset, (uuidEnd < 0 ? HeaderSize : uuidEnd) - UuidOffset);
        return new Frame(BigEndian(b, 0), BigEndian(b, 4), uuid, b[HeaderSize..(HeaderSize + length)]);
    }

    public byte[] ToBytes()
    {
        byte[] b = new byte[HeaderSize + Data.Length];
        BinaryPrimitives.WriteInt32BigEndian(b.AsSpan(0), Method);
        BinaryPrimitives.WriteInt32BigEndian(b.AsSpan(4), Sequence);
        BinaryPrimitives.WriteInt32BigEndian(b.AsSpan(8), Data.Length);
        Encoding.Latin1.GetBytes(Uuid).CopyTo(b, UuidOffset);
        Data.CopyTo(b, HeaderSize);
        return b;
    }

    public string Name => Method switch
    {
        OPEN => "OPEN", APPLICATION => "APPLICATION", CLOSE_SESSION => "CLOSE_SESSION", NOOP => "NOOP",
        REGISTER => "REGISTER", CREATE_SESSION => "CREATE_SESSION", CLOSE_ALL_SESSIONS => "CLOSE_ALL_SESSIONS", _ => $"UNKNOWN({Method})",
    };

    static int BigEndian(byte[] b, int offset) => BinaryPrimitives.ReadInt32BigEndian(b.AsSpan(offset));
}

class Relay(string targetHost, int targetPort)
{
    readonly ConcurrentDictionary<string, TcpClient> sessions = new();
    readonly ConcurrentDictionary<string, BlockingCollection<Frame>> waiting = new();

    // client:target of a complete session UUID client:target:session
    static string Client(string uuid) => uuid.Split(':').Length > 2 ? uuid[..uuid.LastIndexOf(':')] : uuid;

    BlockingCollection<Frame> Waiting(string uuid) => waiting.GetOrAdd(Client(uuid), _ => new BlockingCollection<Frame>());

    public async Task<byte[]> Receive(Frame frame)
    {
        Console.WriteLine($"received {frame.Name} seq={frame.Sequence} length={frame.Data.Length} uuid={frame.Uuid}");
        List<Frame> answer = new();
        switch (frame.Method)
        {
            case Frame.REGISTER:
                answer.Add(frame with { Method = Frame.CREATE_SESSION, Data = [] });
                break;
            case Frame.OPEN:
                TcpClient connection = new();
                await connection.ConnectAsync(targetHost, targetPort);
                sessions[frame.Uuid] = connection;
                _ = Task.Run(() => Pump(frame.Uuid, connection));
                break;
            case Frame.APPLICATION:
                if (sessions.TryGetValue(frame.Uuid, out TcpClient open))
                {
                    await open.GetStream().WriteAsync(frame.Data);
                }
                break;
            case Frame.CLOSE_SESSION:
                Close(frame.Uuid);
                break;
            case Frame.CLOSE_ALL_SESSIONS:
                foreach (string uuid in sessions.Keys.Where(uuid => Client(uuid) == frame.Uuid))
                {
                    Close(uuid);
                }
                break;
            case Frame.NOOP:
                BlockingCollection<Frame> queue = Waiting(frame.Uuid);
                Frame first = await Task.Run(() => queue.TryTake(out Frame taken, 2000) ? taken : null);
                for (Frame next = first; next != null; next = queue.TryTake(out Frame more) ? more : null)
                {
                    answer.Add(next);
                }
                break;
        }
        return answer.SelectMany(f => f.ToBytes()).ToArray();
    }

    void Close(string uuid)
    {
        if (sessions.TryRemove(uuid, out TcpClient connection))
        {
            connection.Close();
        }
    }

    // What the target sends goes to the client as APPLICATION frames numbered from 0; its close as CLOSE_SESSION.
    async Task Pump(string uuid, TcpClient connection)
    {
        int sequence = 0;
        byte[] buffer = new byte[8192];
        try
        {
            int read;
            while ((read = await connection.GetStream().ReadAsync(buffer)) > 0)
            {
                Waiting(uuid).Add(new Frame(Frame.APPLICATION, sequence, uuid, buffer[..read]));
                sequence = sequence == 9999 ? 0 : sequence + 1;
            }
        }
        catch (Exception)
        {
        }
        if (sessions.TryRemove(uuid, out _))
        {
            connection.Close();
            Waiting(uuid).Add(new Frame(Frame.CLOSE_SESSION, sequence, uuid, []));
        }
    }
}

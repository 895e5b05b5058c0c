// Stand-in for the Qingguo share-proxy API (https://share.proxy.qg.net): GET /pool hands out proxies from its own loopback pool.
var app = WebApplication.Create(args);
var minutes = app.Configuration.GetValue("Minutes", 30);
var count = 0;

app.MapGet("/pool", (string? key, int num) =>
{
    var requestId = Guid.NewGuid().ToString("N");
    if (key != app.Configuration["Key"]) return Results.Json(new { code = "INVALID_KEY", request_id = requestId });

    var deadline = DateTime.Now.AddMinutes(minutes).ToString("yyyy-MM-dd HH:mm:ss");
    var data = Enumerable.Range(0, num).Select(_ => Interlocked.Increment(ref count)).Select(n => $"127.0.{n / 250}.{n % 250 + 1}")
        .Select(ip => new { proxy_ip = ip, server = $"{ip}:1080", area = "本机", isp = "loopback", deadline });
    return Results.Json(new { code = "SUCCESS", data, request_id = requestId });
});

app.Run();

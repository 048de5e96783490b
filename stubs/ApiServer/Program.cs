// Stand-in for the cloud-desktop service's server (see README): run it, then start the client.
using ApiServer;

var app = StubServer.Build(args);
if (!args.Any(a => a.StartsWith("--urls")))
    app.Urls.Add("http://localhost:5080");
app.Run();

// Stand-in for the document server that the client talks to (the real one can't be had).
// dotnet run --project stubs/Server -- --urls http://127.0.0.1:8080 --root <folder> [--https]
ObleTor.StubServer.ServerHost.Build(args).Run();

// Stand-in of the launcher's web server (the real one can't be had here): command-line entry point.

public static class Program
{
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
        var server = new StandInServer(port);
        server.Start();
        Console.WriteLine("[Server] listening on " + server.BaseUrl);
        Thread.Sleep(Timeout.Infinite);
    }
}

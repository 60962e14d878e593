// Stand-in for the telematics server the app talks to: started with
// dotnet run --project stubs/Server -- --urls http://127.0.0.1:PORT
namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            TelematicsServer.Build(args).Run();
        }
    }
}

// The stand-in hosts (see README): one small web app on 127.0.0.1 that serves, at their real relative
// paths, the outside hosts these machines cannot reach.
namespace StandInHosts;

public static class Program
{
    public static void Main(string[] args) => Hosts.Build(args).Run();
}

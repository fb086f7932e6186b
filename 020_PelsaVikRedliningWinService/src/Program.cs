using Topshelf;

namespace PelsaVik.Redlining.WinService
{
    public static class Program
    {
        public static int Main() => (int)HostFactory.Run(host => host.Service<RedliningService>());
    }
}

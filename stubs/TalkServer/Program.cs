// The stand-in IM server: see README.md.
namespace TalkServer
{
    class Program
    {
        static void Main(string[] args)
        {
        }
    }
}

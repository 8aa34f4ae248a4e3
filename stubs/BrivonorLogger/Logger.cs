// Stand-in for the maker's BrivonorLogger package (no registry serves it): only the members ObroVel calls.
namespace BrivonorLogger;

public class Logger
{
    public void Debug(string message) => Console.Error.WriteLine(message);
}

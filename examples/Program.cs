/*
 * Checks out a licence from the command line. Each "--host" with a value after it sets the host,
 * and every other argument is a feature. The calls then run in a fixed order: minitialize opens
 * the library managers, a manager gets the features and host, index 0 is acquired and reported as
 * a number, a mapped code and an exception message, and then the features are cleared, the manager
 * disposed and mterminate closes the managers.
 */
using System;
using System.Collections;
using flex_licensing;

// Runs the library's jobs for the features named on the command line, printing each result.
internal static class Program
{
    private static int Main(string[] args)
    {
        var features = new ArrayList();
        string host = null;
        for (int i = 0; i < args.Length; i++)
        {
            // A "--host" given last, with no value after it, falls to the else branch and is added
            // as a feature.
            if (args[i] == "--host" && i + 1 < args.Length)
            {
                host = args[++i];
            }
            else
            {
                features.Add(args[i]);
            }
        }
        if (features.Count == 0)
        {
            Console.Error.WriteLine("usage: mono Example.exe FEATURE... [--host port@host]");
            return 2;
        }

        Console.WriteLine("minitialize: " + CLicenseManager.minitialize());
        var manager = new CLicenseManager();
        manager.Features = features;
        Console.WriteLine("features: " + string.Join(", ", manager.Features.ToArray()));
        if (host != null)
        {
            manager.SetHostName(host);
        }
        int result = manager.AcquireLicense(0);
        Console.WriteLine("AcquireLicense(0): " + result);
        Console.WriteLine("GetErrorCode: " + manager.GetErrorCode(result));
        Console.WriteLine("CreateException: " + manager.CreateException(result, "AcquireLicense", "checking out " + features[0]).Message);
        manager.ClearFeatures();
        Console.WriteLine("features after ClearFeatures: " + manager.Features.Count);
        manager.Dispose();
        Console.WriteLine("disposed");
        Console.WriteLine("mterminate: " + CLicenseManager.mterminate());
        return 0;
    }
}

// Does the host's part for one of the three parts: dotnet run --project example -- salsa|analytics|ads
using System;

static class Program
{
    static int Main(string[] args)
    {
        switch (args.Length > 0 ? args[0] : "")
        {
            case "salsa": SalsaExample.Run(); return 0;
            case "analytics": AnalyticsExample.Run(); return 0;
            case "ads": AdsExample.Run(); return 0;
            default:
                Console.Error.WriteLine("usage: dotnet run --project example -- salsa|analytics|ads");
                return 1;
        }
    }
}

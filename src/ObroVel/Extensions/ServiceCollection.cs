/*
 * Registers the label printer and designer services as transient, only on Windows, and only after
 * a Logger and a Code128Service are already registered, so those must be added to the collection
 * before this call.
 */
using BrivonorBarCodes;
using ObroVel;
using BrivonorLogger;
using Microsoft.Extensions.DependencyInjection;

namespace ObroVel.Extensions;

public static class ServiceCollection
{
    public static void AddLabelPrinterServices(this IServiceCollection services)
    {
        if (!OperatingSystem.IsWindows())
        {
            throw new PlatformNotSupportedException("This application is only supported on Windows");
        }

        // Only the registered service type is compared, so a Logger registered under another type
        // fails this check.
        if (services.All(s => s.ServiceType != typeof(Logger)))
        {
            throw new InvalidOperationException("Brivonor Logger service is required");
        }
        
        if (services.All(s => s.ServiceType != typeof(Code128Service)))
        {
            throw new InvalidOperationException("Brivonor Code128 service is required");
        }
        
        services.AddTransient<LabelPrinterService>();
        services.AddTransient<LabelDesignerService>();
    }
}

/*
 * Registers the label printer services after checking the platform and the required dependencies.
 * It also records the extra-fields type T in LabelPrinterOptions.
 */
using System.Linq;
using BrivonorBarCodes;
using ObroVel.Models;
using ObroVel.Options;
using Microsoft.Extensions.DependencyInjection;
using BrivonorLogger;

namespace ObroVel.Extensions;

public static class ServiceCollectionExtensions
{
    public static void AddLabelPrinterServices<T>(this IServiceCollection services) where T : PrintingJobExtraFields, new()
    {
        if (!OperatingSystem.IsWindows())
            throw new PlatformNotSupportedException("This application is only supported on Windows");

        // Logger and Code128Service must already be registered before this call. On an empty
        // collection All returns true, so this check throws.
        if (services.All(s => s.ServiceType != typeof(Logger)))
            throw new InvalidOperationException("Brivonor Logger service is required");
        
        if (services.All(s => s.ServiceType != typeof(Code128Service)))
            throw new InvalidOperationException("Brivonor Code128 service is required");

        services.Configure<LabelPrinterOptions>(o =>
        {
            o.Type = typeof(T);
        });
        
        // Transient registration means each resolution creates a new instance.
        services.AddTransient<LabelPrinterService>();
        services.AddTransient<LabelDesignerService>();
    }
}

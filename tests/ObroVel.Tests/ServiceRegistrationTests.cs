/*
 * On the non-Windows test system, both AddLabelPrinterServices overloads must throw
 * PlatformNotSupportedException and leave no LabelPrinterService registration behind.
 */
using BrivonorBarCodes;
using BrivonorLogger;
using Microsoft.Extensions.DependencyInjection;
using ObroVel.Extensions;
using ObroVel.Models;
using Xunit;

namespace ObroVel.Tests;

public class ServiceRegistrationTests
{
    /// <summary>
    /// An empty subclass, needed only as the generic argument.
    /// </summary>
    private class ExtraFields : PrintingJobExtraFields;

    [Fact]
    public void RegistrationRefusesANonWindowsSystem()
    {
        var services = new Microsoft.Extensions.DependencyInjection.ServiceCollection();
        services.AddSingleton<Logger>();
        services.AddSingleton<Code128Service>();

        Assert.Throws<PlatformNotSupportedException>(() => services.AddLabelPrinterServices<ExtraFields>());
        Assert.Throws<PlatformNotSupportedException>(() => services.AddLabelPrinterServices());
        // The check must fire before LabelPrinterService is added.
        Assert.DoesNotContain(services, s => s.ServiceType == typeof(LabelPrinterService));
    }
}

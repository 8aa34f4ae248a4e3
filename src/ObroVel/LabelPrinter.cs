/*
 * Declares an empty printer class whose imports cover bar codes, logging, printing, timers and
 * concurrent collections.
 */
using BrivonorBarCodes;
using ObroVel.Models;
using ObroVel.Models.Abstract;
using ObroVel.Models.Elements;
using BrivonorLogger;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Drawing.Printing;
using System.Timers;

namespace ObroVel
{
    public class LabelPrinter
    {
    }
}

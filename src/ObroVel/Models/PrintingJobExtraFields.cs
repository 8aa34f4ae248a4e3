/*
 * Empty owned base; derived types add a printing job's extra fields.
 */
using Microsoft.EntityFrameworkCore;

namespace ObroVel.Models;

[Owned]
public abstract class PrintingJobExtraFields;

/*
 * Holds a language's short and long names, set only during initialization.
 */
namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.General.Models;

public class LanguageModel
{
    public string ShortName { get; init; }
    public string LongName { get; init; }
}

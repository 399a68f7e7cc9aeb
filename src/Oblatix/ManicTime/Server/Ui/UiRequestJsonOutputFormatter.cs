/*
 * Shared MVC JSON output formatter built from the UI request serializer options.
 */
using Oblatix.ManicTime.Shared.Ui;
using Microsoft.AspNetCore.Mvc.Formatters;

namespace Oblatix.ManicTime.Server.Ui;

public static class UiRequestJsonOutputFormatter
{
    public static readonly SystemTextJsonOutputFormatter Default = new(UiRequestJsonOptions.Default);
}

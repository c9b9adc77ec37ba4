using System;
using System.Collections.Generic;
using System.Linq;
using Spreado.Design;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// The field registration keys that a reference name (Source.Property of the designer's Names
/// list) may be registered under: its own source first, then the model type that the source's
/// view shows (Batch is registered as BatchFile, Level as Response, IstdResult as Result).
/// </summary>
internal static class ReferenceNameFieldIdentity
{
    internal static IEnumerable<(string Source, string Property)> EnumerateRegistrationLookupKeys(string source, string property)
    {
        yield return (source, property);

        Type? viewType = ReferenceNameDescriptions.ViewTypes
            .FirstOrDefault(view => string.Equals(view.Source, source, StringComparison.OrdinalIgnoreCase)).ViewType;
        for (Type? type = viewType; type != null; type = type.BaseType)
        {
            if (type.IsGenericType)
            {
                string modelName = type.GetGenericArguments()[0].Name;
                if (!string.Equals(modelName, source, StringComparison.OrdinalIgnoreCase))
                {
                    yield return (modelName, property);
                }

                yield break;
            }
        }
    }
}

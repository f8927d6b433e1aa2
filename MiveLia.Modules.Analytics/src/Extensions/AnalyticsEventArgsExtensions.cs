/*
 * Flattens an analytics event-args object into name/value strings for telemetry. TypeDescriptor
 * lists its properties, and each non-null value is stored through ToString. A property that holds
 * null produces no key at all, rather than an empty entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MiveLia.Modules.Analytics.Extensions;

internal static class AnalyticsEventArgsExtensions
{
    public static IDictionary<string, string?> ToDictionary(this Api.AnalyticsEventArgs.AnalyticsEventArgsBase eventArgs)
    {
        if (eventArgs is null)
            throw new NullReferenceException();
        Dictionary<string, string?> dictionary = [];
        foreach (PropertyDescriptor? propertyDescriptor in TypeDescriptor.GetProperties(eventArgs))
        {
            object? value = propertyDescriptor.GetValue(eventArgs);
            if (value is not null)
                dictionary.Add(propertyDescriptor.Name, value.ToString());
        }
        return dictionary;
    }
}

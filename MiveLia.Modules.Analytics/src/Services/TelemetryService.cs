/*
 * Wraps an Application Insights TelemetryClient and attaches a fixed set of machine and app
 * properties to every event and exception it sends. These properties are gathered once in the
 * constructor. Each TrackEvent or TrackException call copies them into a new dictionary and adds
 * its own entry, so the shared set is not changed after construction. Event arguments are
 * flattened by ToDictionary and sent as a single JSON string under "Properties".
 */
using MiveLia.Modules.Analytics.Api;
using MiveLia.Modules.Analytics.Api.Events;
using MiveLia.Modules.Analytics.Extensions;

using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Windows;
using System.Xml;

namespace MiveLia.Modules.Analytics.Services;

internal class TelemetryService : ITelemetryService
{
    private TelemetryClient _telemetryClient;
    /// <summary>
    /// Built once by SetCustomDimensions; any entry whose source could not be read stays null.
    /// </summary>
    private readonly Dictionary<string, string> _customDimensions;

    public TelemetryService()
    {
        string connectionString = Properties.Settings.Default.TelemetryConnectionString;
        _telemetryClient = new TelemetryClient(new TelemetryConfiguration() { ConnectionString = connectionString});
        _customDimensions = SetCustomDimensions();
    }

    public void TrackEvent(AnalyticsEventBase eventObj)
    {
        // Copying keeps the per-event Properties entry out of the shared dimensions, so it does
        // not appear on later events or exceptions.
        Dictionary<string, string> customDimensions = new(_customDimensions);
        // If EventArgs is null, ?. passes null to SerializeObject, which produces the JSON text
        // null.
        customDimensions["Properties"] = JsonConvert.SerializeObject(eventObj.EventArgs?.ToDictionary());
        _telemetryClient.TrackEvent(eventObj.EventName, customDimensions);
    }
    public void TrackException(Exception exception, string exceptionEventArgsName)
    {
        Dictionary<string, string> customDimensions = new(_customDimensions)
        {
            ["ExceptionEventArgsName"] = exceptionEventArgsName
        };
        _telemetryClient.TrackException(exception, customDimensions);
    }

    private static Dictionary<string, string> SetCustomDimensions()
    {
        // Every key is present from the start, so each report carries the same keys. Each try
        // block below fills one group and swallows its own failure, so a source that cannot be
        // read leaves only its own keys null.
        Dictionary<string, string> customDimensions = new() {
            { "AppBuild", null },
            { "AppCenterInstallId", null },
            { "DeviceModel", null },
            { "Locale", null },
            { "OsVersion", null },
            { "ScreenSize", null },
            { "OsSerialNumber", null}
        };
        try
        {
            // App build.
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            customDimensions["AppBuild"] = versionInfo.FileVersion.ToString();
        }
        catch { }
        try
        {
            // Appcenter configuration file.
            string exeConfigPath = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            // The file is searched for in the folder one level above the folder holding the
            // per-user config file, and the first match is used.
            string path = Directory.GetParent(exeConfigPath).Parent.GetFiles("AppCenter.config").FirstOrDefault().FullName;
            if (path is not null)
            {
                XmlDocument document = new();
                using (FileStream stream = File.Open(path, FileMode.Open))
                {
                    document.Load(stream);
                }
                // Only the first add element with the install-id key is read, and only when it has
                // a value attribute.
                XmlNodeList appCenterInstallIdNodes = document.SelectNodes(@".//add[@key='AppCenterInstallId']");
                if (appCenterInstallIdNodes.Count > 0)
                {
                    if (appCenterInstallIdNodes[0]?.Attributes["value"] is not null)
                        customDimensions["AppCenterInstallId"] = appCenterInstallIdNodes[0].Attributes["value"].Value;
                }
            }

        }
        catch { }
        try
        {
            // OS version.
            ManagementObject operatingSystemObject = new("Win32_OperatingSystem=@");
            // Version is stored before SerialNumber is read, so if SerialNumber fails, OsVersion
            // is kept and OsSerialNumber stays null.
            customDimensions["OsVersion"] = operatingSystemObject["Version"].ToString();
            customDimensions["OsSerialNumber"] = operatingSystemObject["SerialNumber"].ToString();
        }
        catch { }
        try
        {
            // Device model.
            customDimensions["DeviceModel"] = GetComputerSystem()["Model"].ToString();
        }
        catch { }
        // InstalledUICulture is the culture of the OS installation, not the current user's. Screen
        // size comes from WPF SystemParameters in device-independent units, so a 1920-pixel-wide
        // screen at 125% scaling reports 1536.
        try
        {
            // Locale.
            customDimensions["Locale"] = CultureInfo.InstalledUICulture.Name;
            // Screen size.
            customDimensions["ScreenSize"] = $"{SystemParameters.PrimaryScreenWidth}x{SystemParameters.PrimaryScreenHeight}";
        }
        catch { }
        return customDimensions;
    }
    /// <summary>
    /// Returns the first Win32_ComputerSystem instance, or null when WMI lists none. The caller's
    /// indexer access on null then throws, the exception is caught, and DeviceModel stays null.
    /// </summary>
    private static ManagementObject GetComputerSystem()
    {
        ManagementClass managementClass = new("Win32_ComputerSystem");
        foreach (ManagementObject computerSystemObject in managementClass.GetInstances().Cast<ManagementObject>())
            return computerSystemObject;
        return null;
    }
}

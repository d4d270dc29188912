using System;
using System.Net.Http;
using System.Text.Json.Nodes;
using ObleTor.Clients.Windows.Wrappers;

/// <summary>
/// The security policy of the server the application logs in to: the values the server sent
/// last, kept in the settings so that they hold while offline too.
/// </summary>
internal class SecurityPolicyHandle : IDisposable
{
    private readonly ApplicationWindows application;

    public SecurityPolicyHandle(ApplicationWindows application)
    {
        this.application = application;
    }

    /// <summary>
    /// True while the policy is being read, so that its own answer does not count as a change.
    /// </summary>
    public bool IsReloading { get; private set; }

    public string Version
    {
        get { return Values == null ? null : (string)Values["version"]; }
    }

    private JsonObject Values
    {
        get { return application.Settings.Policy; }
    }

    /// <summary>
    /// Reads the policy from the server again; while offline the last values stay.
    /// </summary>
    public void Reload()
    {
        if (application.Connection == null || !application.IsOnline)
            return;
        IsReloading = true;
        try
        {
            application.Settings.Policy = (JsonObject)application.Connection.Call(HttpMethod.Get, "api/policy");
            application.SaveSettings();
        }
        catch (HttpRequestException)
        {
        }
        finally
        {
            IsReloading = false;
        }
    }

    public bool GetBool(string name)
    {
        var value = Values == null ? null : Values[name];
        return value != null && (bool)value;
    }

    public long GetLong(string name)
    {
        var value = Values == null ? null : Values[name];
        return value == null ? 0 : (long)value;
    }

    public string GetString(string name)
    {
        var value = Values == null ? null : Values[name];
        return value == null ? null : (string)value;
    }

    public void Dispose()
    {
    }
}

using System.IO.Abstractions;
using GallaTor.Domain.Authorization;
using GallaTor.Domain.Authorization.StrongIds;
using GallaTor.Update;
using Lordaren.Authentication.Entities;

namespace Lordaren.GestIpg.Settings;

/// <summary>The "GestIpg" section of the configuration.</summary>
public sealed class GestIpgSettings
{
    public string ModelsDirectory { get; set; } = "";
}

/// <summary>The application as the backend knows it, and where the program runs from.</summary>
public sealed class RuntimeApplication(string? code)
{
    public string? Code { get; } = code;

    public AppId Id { get; set; }

    public ExeInfo ExeInfo { get; } = new(new FileSystem().DirectoryInfo.New(AppContext.BaseDirectory));
}

public sealed record ExeInfo(IDirectoryInfo Location);

/// <summary>What GestIpg learns while it starts: the application, the mode, the user and the permissions.</summary>
public sealed class GestIpgRuntimeSettings(string? appUid)
{
    public RuntimeApplication Application { get; } = new(appUid);

    public bool IsRunningAppTesteur { get; set; }

    public IDirectoryInfo? ModelsDirectory { get; set; }

    public string? AdGenericPassword { get; private set; }

    public User? User { get; private set; }

    public PermissionSet? Permissions { get; private set; }

    public bool IsRealUser { get; private set; }

    public void ApplicationStart(StartToken startToken)
    {
        Application.Id = new AppId(startToken.ApplicationId);
        AdGenericPassword = startToken.GenericPassword;
    }

    public void SetUser(User user, PermissionSet permissions, bool isRealUser) => (User, Permissions, IsRealUser) = (user, permissions, isRealUser);
}

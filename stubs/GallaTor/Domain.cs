// Stand-in for the GallaTor framework (no registry serves it): the domain's requests, answers and ids.
namespace GallaTor.Domain.Update.DTOs
{
    public sealed record ApplicationFileDto(string Name, long Length);

    public sealed record UpdateCheckRequest(string AppCode, bool NeedFiles, Guid RequestId, IReadOnlyList<ApplicationFileDto> Files);

    public sealed record UpdateCheckResponse(bool NeedsUpdate, string? StartToken);

    public sealed record StartTokenResponse(int ApplicationId, string GenericPassword);
}

namespace GallaTor.Domain.Authentication.DTOs
{
    public sealed record LoginRequest(string AppCode, string Login, string? Password);
}

namespace GallaTor.Domain.Authorization
{
    public sealed class PermissionSet : HashSet<object>;
}

namespace GallaTor.Domain.Authorization.StrongIds
{
    public readonly record struct UserId(int Value);

    public readonly record struct AppId(int Value);
}

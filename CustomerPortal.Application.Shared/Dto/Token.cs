/*
 * An access token paired with its refresh token, sent together in one body.
 */
namespace CustomerPortal.Application.Shared.Dto.Token;

public class RefreshTokenDto
{
    public string? Token { get; set; }
    public string? RefreshToken { get; set; }
}

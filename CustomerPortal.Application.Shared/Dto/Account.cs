using CustomerPortal.Application.Shared.Dto.Company;
using CustomerPortal.Application.Shared.Dto.Roles;

namespace CustomerPortal.Application.Shared.Dto.Account;

public class UserDTO
{
    public int Id { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
    public string? Avatar { get; set; }
    public bool IsActive { get; set; }
    public CompanyDto? Company { get; set; }
    public RoleDto? Role { get; set; }
}

public class LoginModelDTO
{
    public string? Email { get; set; }
    public string? Password { get; set; }
    public bool RememberMe { get; set; }
}

/// <summary>
/// The answer to a sign-in or a token refresh; ReturnMessage holds a translation key on failure.
/// </summary>
public class AuthResponseDto
{
    public bool ReturnState { get; set; }
    public string? ReturnMessage { get; set; }
    public string? Token { get; set; }
    public string? RefreshToken { get; set; }
}

public class ResetDto
{
    public string? Email { get; set; }
}

/// <summary>
/// Sets a password with the one-time code of an invitation or a reset link.
/// </summary>
public class RegisterUser
{
    public string? Email { get; set; }
    public string? Password { get; set; }
    public string? ConfirmPassword { get; set; }
    public string? Code { get; set; }
    public string? Type { get; set; }
}

public class RegisterModelDto
{
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
    public string? Role { get; set; }
    public CompanyDto? Company { get; set; }
}

public class PagedUserDto
{
    public string? Search { get; set; }
    public int CompanyId { get; set; }
    public int SkipCount { get; set; }
    public int TakeCount { get; set; }
}

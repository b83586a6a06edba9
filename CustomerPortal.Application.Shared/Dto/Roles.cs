/*
 * A role as the server lists it; Id is nullable, so a role may come without one.
 */
namespace CustomerPortal.Application.Shared.Dto.Roles;

public class RoleDto
{
    public int? Id { get; set; }
    public string? Name { get; set; }
}

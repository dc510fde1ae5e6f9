/*
 * User name and password pair supplied to authenticate.
 */
namespace LANBERO.Application.Web.UseCases.Users.Authenticate.DTO;

public class UserCredentialDTO
{
    public required string UserName { get; set; }
    public required string Password { get; set; }
}

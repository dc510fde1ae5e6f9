/*
 * Supplies the key used to sign JWT tokens.
 */
namespace LANBERO.Application.Common.Providers;

public interface IJwtConfigProvider
{
    string GetSigningKey();
}

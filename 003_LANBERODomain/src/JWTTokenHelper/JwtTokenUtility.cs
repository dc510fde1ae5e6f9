/*
 * Builds a signed JWT from a TokenGenerateContext. The subject and name claims come first, then
 * each ClaimsSource pair in order. Issuer, audience and key come from JwtConfig, and the expiry
 * comes from Expiry.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;

namespace JWTTokenHelper;

public class JwtConfig
{
    public string? Audience { get; set; }
    public string? Issuer { get; set; }
    public string JwtKey { get; set; } = string.Empty;
}

public class TokenGenerateContext
{
    public required JwtConfig Config { get; set; }
    public DateTime Expiry { get; set; }
    public int ExpirySeconds { get; set; }
    public string? Name { get; set; }
    public string? Subject { get; set; }
    public IEnumerable<(string Type, string Value)> ClaimsSource { get; set; } = [];
}

public static class JwtTokenUtility
{
    /// <summary>
    /// An HS256 token signed with the configured key.
    /// </summary>
    public static string GenerateToken(TokenGenerateContext context)
    {
        // A null Subject or Name still adds the claim, with an empty value.
        var claims = new List<Claim> { new(JwtRegisteredClaimNames.Sub, context.Subject ?? ""), new(JwtRegisteredClaimNames.Name, context.Name ?? "") };
        claims.AddRange(context.ClaimsSource.Select(c => new Claim(c.Type, c.Value)));
        // The key is the UTF-8 bytes of JwtKey, so tokens validate only against that same string.
        var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(context.Config.JwtKey));
        var token = new JwtSecurityToken(context.Config.Issuer, context.Config.Audience, claims,
            expires: context.Expiry, signingCredentials: new SigningCredentials(key, SecurityAlgorithms.HmacSha256));
        return new JwtSecurityTokenHandler().WriteToken(token);
    }
}

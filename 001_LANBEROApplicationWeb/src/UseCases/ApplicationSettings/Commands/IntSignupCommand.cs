/*
 * Reads the sign-up settings stored as key/value rows, copies each onto a SignUpSetting object by
 * reflection, and returns a short-lived JWT carrying the configured sign-up view as its "view"
 * claim. The token subject is a fresh GUID, so it identifies no user.
 */
using AutoMapper;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Requests;
using LANBERO.Domain.ValueObjects;
using LANBERO.GenericDomain.Entities;
using JWTTokenHelper;
using LANBERO.Shared.DTOs;
using System.Reflection;

namespace LANBERO.Application.Web.UseCases.ApplicationSettings.Commands;

public class IntSignupCommand : IRequest<UserToken>
{
    public class GetSignUpSettingsHandler : RequestHandler<IntSignupCommand, SiteSettings, UserToken>
    {
        private readonly JwtConfig jwtConfig;
        public GetSignUpSettingsHandler(IUnitOfWork unitOfWork, JwtConfig jwtConfig) : base(unitOfWork)
        {
            this.jwtConfig = jwtConfig;
        }
        protected override async Task<UserToken> HandleRequest(IntSignupCommand request, CancellationToken cancellationToken)
        {
            // Each row's Key names a SignUpSetting property; keys with no matching writable
            // property are skipped.
            var data = await repository.Find(x => x.SettingId == "SignUpSetting");
            var settings = new SignUpSetting();
            foreach (var item in data)
            {
                var property = typeof(SignUpSetting).GetProperty(item.Key);
                if (property != null && property.CanWrite)
                {
                    // Convert.ChangeType throws if the stored value cannot be turned into the
                    // property's type, which fails the whole request.
                    var converted = Convert.ChangeType(item.Value, property.PropertyType);

                    property.SetValue(settings, converted);
                }
            }
            
            var now = DateTime.UtcNow;
            // 360 seconds is six minutes; the same figure sets the token's expiry time and the
            // lifetime reported in UserToken.
            int secondsExpiry = 360;
            return UserToken.Create(JwtTokenUtility.GenerateToken(new TokenGenerateContext
            {
                Config = jwtConfig,
                Expiry = now.AddSeconds(secondsExpiry),
                Name = "",
                Subject = Guid.NewGuid().ToString(),
                ExpirySeconds = secondsExpiry,
                ClaimsSource = new[] { ("view", settings.SignUpView ?? "") }
            }), secondsExpiry);

        }
    }
}

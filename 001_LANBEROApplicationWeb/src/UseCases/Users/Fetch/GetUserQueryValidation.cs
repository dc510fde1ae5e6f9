/*
 * Requires a GetUserByIdQuery to carry a non-empty UserId before it is handled.
 */
using AutoMapper;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Application.Common.Extensions;
using LANBERO.Application.Web.UseCases.Users.Specification;
using FluentValidation;
using LANBERO.GenericDomain.Entities;
using MediatR;
using Microsoft.Extensions.Logging;
using LANBERO.Shared.DTOs.Users;

namespace LANBERO.Application.Web.UseCases.Users.Fetch
{
    public class GetUserQueryValidation : AbstractValidator<GetUserByIdQuery>
    {
        public GetUserQueryValidation()
        {
            // NotEmpty rejects null, empty and default values of UserId.
            RuleFor(x => x.UserId).NotEmpty();
        }
    }
}

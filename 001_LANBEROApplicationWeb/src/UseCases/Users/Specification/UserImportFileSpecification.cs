/*
 * Selects one import file by id and includes its organisation plus the Organisation.Admins.Admin
 * path, so the admin users load with it.
 */
using System;
using LANBERO.Application.Common.Specifications;
using LANBERO.GenericDomain.Entities;

namespace LANBERO.Application.Web.UseCases.Users.Specification;

public class UserImportFileSpecification : BaseSpecification<UserImportFile>
{
    public UserImportFileSpecification(Guid id) 
      : base(x => x.Id == id) {
        AddInclude("Organisation");
        AddInclude("Organisation.Admins.Admin");
    }
}

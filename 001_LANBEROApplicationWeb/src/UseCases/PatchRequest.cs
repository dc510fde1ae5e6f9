/*
 * Base for organisation-scoped patch requests, holding a JSON Patch document for T, which must be
 * a class with a parameterless constructor.
 */
using Microsoft.AspNetCore.JsonPatch;

namespace LANBERO.Application.Web.UseCases;

public abstract class PatchRequest<T> : OrganisationRequest where T : class, new() {
    protected PatchRequest( JsonPatchDocument<T> patchDocument ) {
        PatchDocument = patchDocument;
    }

    public required JsonPatchDocument<T> PatchDocument { get; set; }
}

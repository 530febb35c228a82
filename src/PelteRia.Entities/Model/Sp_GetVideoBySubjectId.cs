/*
 * Has no properties, so the context's model scan skips it, and it is never mapped as an entity.
 */
namespace PelteRia.Entities.Model;

public class Sp_GetVideoBySubjectId
{
}

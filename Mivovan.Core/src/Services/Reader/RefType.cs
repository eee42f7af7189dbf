/*
 * Classifies a link target as book, interactive or external.
 */
namespace Mivovan.Core.Services.Reader
{
    public enum RefType
    {
        Book,
        Interactive,
        External
    }
}

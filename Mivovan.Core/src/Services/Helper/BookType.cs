/*
 * Book categories. Efu is pinned to 0 and the rest count up, so Other equals 12. Inserting a
 * member shifts every later value.
 */
namespace Mivovan.Core.Services.Helper
{
    public enum BookType
    {
        Efu = 0,
        Trainer,
        SchoolReadingAst,
        AuxiliaryBook,
        Fiction,
        TeachersPlan,
        Metodic,
        SchoolChemistry,
        Audio,
        OgeEge,
        InteractiveCharts,
        Tutor,
        Other
    }
}

/*
 * Holds the process arguments for the whole program; Args stays null until some code assigns it.
 */
namespace Mivovan.Core.Services.Helper
{
    public static class RunArguments
    {
        public static string[] Args { get; set; }
    }
}

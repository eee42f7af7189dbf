/*
 * Names the numeric HTTP status codes the server uses; they are writable static fields, not
 * constants.
 */
namespace Mivovan.Core.Services.HttpService
{
    public class CrossResponseStatus
    {
        public static int Ok = 200;
        public static int NotFound = 404;
        public static int RangeNotSatisfiable = 416;
        public static int PartialContent = 206;
        public static int NotRegistered = 401;
    }
}

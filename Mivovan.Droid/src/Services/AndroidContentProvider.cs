/*
 * Supplies the content schema as a loopback HTTP base address, which callers may reassign.
 */
using Mivovan.Core.Models.Interfaces;

namespace Mivovan.Droid.Services
{
    class AndroidContentProvider: IAppContentProvider
    {
        public string Schema { get; set; } = "http://127.0.0.1:7076/";
    }
}

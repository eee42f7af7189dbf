/*
 * Attribute carrying a single parameter name, given through its constructor and exposed as Param.
 */
using System;

namespace Mivovan.Core.Network.Common
{
    internal class RequestGetParamAttribute : Attribute
    {
        public string Param { get; set; }

        public RequestGetParamAttribute(string param)
        {
            Param = param;
        }
    }
}

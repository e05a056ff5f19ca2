/*
 * Callback signature taking service and callback indices plus input arguments, and returning
 * output arguments through an out list.
 */
using System.Collections.Generic;

namespace XDOP.Level1
{
    public delegate void ServiceCallbackMethod(
            int serviceIndex, 
            int callbackIndex, 
            List<Level1Argument> args, 
            out List<Level1Argument> outArgs); 

}

/*
 * Callback signature that delivers timestamped external events together with their frame header.
 */
using System;
using System.Collections.Generic;

namespace Valvorix.OptoJump
{
    public delegate void ExternalEventDel(object sender, TimeSpan timestamp, OJFrameHeader header, List<ExternalEvent> eventList);
}

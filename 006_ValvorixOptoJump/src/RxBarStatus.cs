/*
 * Callback signature that delivers a timestamped list of bar statuses together with their frame
 * header.
 */
using System;
using System.Collections.Generic;

namespace Valvorix.OptoJump
{
    public delegate void RxBarStatusDel(object sender, TimeSpan timestamp, OJFrameHeader header, List<RxBarStatus> statusList);
}

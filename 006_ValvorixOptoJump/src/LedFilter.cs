/*
 * Removes configured LED ranges from a bar's list of state changes. In that list a State=true
 * entry opens a run at its Position and the next State=false entry closes it. Apply runs once for
 * each LedFilterRange, in stored order, and each pass works on the output of the pass before it.
 * Each run is compared with the range and then dropped, split, cut at its end or cut at its start
 * by editing the list in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace Valvorix.OptoJump
{
    /// <summary>
    /// Keeps an ordered list of ranges; the list constructor keeps the caller's instance, so Add,
    /// Remove and Clear then change that same list.
    /// </summary>
    public class LedFilter : IEnumerable<LedFilterRange>
    {
        private List<LedFilterRange> filterList;

        public LedFilter()
        {
            filterList = new List<LedFilterRange>();
        }

        public LedFilter(List<LedFilterRange> list)
        {
            filterList = list;
        }

        public void Add(LedFilterRange r)
        {
            filterList.Add(r);
        }

        public void Remove(LedFilterRange r)
        {
            filterList.Remove(r);
        }

        public void Clear()
        {
            filterList.Clear();
        }

        /// <summary>
        /// Edits statusList and returns that same instance; numLEDs serves as the end of a run with
        /// no closing false entry, so an open run reaches the last LED.
        /// </summary>
        public List<RxBarStatus> Apply(List<RxBarStatus> statusList, int numLEDs)
        {

            foreach (var f in filterList)
            {
                for (int idx = 0; idx < statusList.Count; )
                {
                    // find first change
                    while (idx < statusList.Count && statusList[idx].State == false)
                        idx++;

                    // no status (on/off) found
                    if (idx == statusList.Count)
                        break;

                    // offIdx marks the run's opening entry; the later edits at offIdx and
                    // offIdxEnd depend on no entry having been removed before them.
                    int offIdx = idx;
                    int posOffStart = statusList[offIdx].Position;

                    // find first change back to "off"
                    idx++;
                    while (idx < statusList.Count && statusList[idx].State == true)
                        idx++;

                    // The run covers posOffStart..posOffEnd inclusive, which is why the closing
                    // Position minus one is its last LED; offIdxEnd = -1 records that no closing
                    // entry exists.
                    int offIdxEnd, posOffEnd;

                    // no second event is "off"
                    if (idx == statusList.Count)
                    {
                        offIdxEnd = -1;
                        posOffEnd = numLEDs;
                    }
                    else
                    {
                        offIdxEnd = idx;
                        idx++;
                        posOffEnd = statusList[offIdxEnd].Position -1;
                    }

                    // in filter range at all?
                    if (posOffStart >= f.StartLED && posOffEnd <= f.EndLED)
                    {
                        // remove any "end" event
                        if (offIdxEnd >= 0)
                            statusList.RemoveAt(offIdxEnd);

                        // if we're at 0, reset bit; otherwise remove off event as well
                        if (posOffStart == 0)
                            statusList[offIdx] = new RxBarStatus(false, 0);
                        else
                            statusList.RemoveAt(offIdx);

                        // Resumes at offIdx, because the indices after offIdx
                        // shifted when entries were removed.
                        idx = offIdx;

                        // The run lay wholly inside the range and is gone, so scanning resumes at
                        // offIdx.
                        continue;
                    }
                    else if (posOffStart < f.StartLED && posOffEnd > f.EndLED)
                    {
                        // Remove the second event..
                        if (offIdxEnd >= 0)
                        {
                            // The run reaches past both ends of the range and is split, e.g.
                            // numLEDs 96, range 10..20, [true@5,false@40] becomes
                            // [true@5,false@10,true@21,false@40]; reopening happens only if
                            // EndLED+1 is below numLEDs.
                            if (f.EndLED + 1 < numLEDs)
                            {
                                statusList.Insert(offIdxEnd, new RxBarStatus(true, (ushort)(f.EndLED + 1))); ;
                                // The insert shifts the old closing entry right, so idx moves with
                                // it.
                                idx++;
                            }
                            else
                            {
                                statusList.RemoveAt(offIdxEnd);
                                idx --;
                            }
                        }
                        else if (f.EndLED + 1 < numLEDs)
                        {
                            statusList.Insert(offIdx + 1, new RxBarStatus(true, (ushort)(f.EndLED + 1))); 
                            idx++;
                        }

                        // .. and insert off
                        statusList.Insert(offIdx + 1, new RxBarStatus(false, (ushort)(f.StartLED)));
                        // The closing entry inserted at offIdx+1 shifts the later entries once
                        // more.
                        idx++;

                        continue;
                    }
                    else if (posOffEnd >= f.StartLED && posOffEnd <= f.EndLED)
                    {
                        // remove 2nd event
                        RxBarStatus r = new RxBarStatus(false, (ushort)(f.StartLED));

                        // The run starts before the range and ends inside it, so its end is pulled
                        // back to StartLED, e.g. range 10..20, [true@5,false@15] becomes
                        // [true@5,false@10].
                        if (offIdxEnd >= 0)
                            statusList[offIdxEnd] = r;
                        else {
                            // The appended entry is counted so that idx equals Count and the scan
                            // for this range ends.
                            statusList.Add(r);
                            idx++;
                        }
                    }
                    else if (posOffStart >= f.StartLED && posOffStart <= f.EndLED)
                    {
                        // remove first dead bit
                        if (posOffStart == 0)
                        {
                            // The run starts inside the range and ends past it, so its start moves
                            // to EndLED+1, e.g. [true@12] with numLEDs 96 and range 10..20 becomes
                            // [true@21]. At LED 0 the first entry becomes false@0 instead.
                            statusList[offIdx] = new RxBarStatus(false, 0);

                            if (f.EndLED + 1 < numLEDs)
                            {
                                statusList.Insert(offIdx+1, new RxBarStatus(true, (ushort)(f.EndLED + 1)));
                                idx++;
                            }
                        }
                        else if (f.EndLED + 1 < numLEDs)
                            statusList[offIdx] = new RxBarStatus(true, (ushort)(f.EndLED + 1));
                        else
                        {
                            // Nothing of the run is left beyond the range, so the opening entry is
                            // dropped and idx steps back with the shifted list.
                            statusList.RemoveAt(offIdx);
                            idx--;
                        }
                    }
                }
            }

            return statusList;
        }



        public System.Collections.Generic.IEnumerator<LedFilterRange> GetEnumerator()
        {
            return filterList.GetEnumerator();
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return filterList.GetEnumerator();
        }
    }
}

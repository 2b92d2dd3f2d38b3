/*
 * Holds FA/EN integer pairs as two-element rows, skipping any pair that has a zero member, and
 * replays them in insertion order to a callback.
 */
using System.Collections.Generic;

namespace libSelrotra
{
    public class MapFA2EN : List<int[]>
    {
        public MapFA2EN()
        {
            Clear();
        }

        public string csvHeader()
        {
            return "FA,EN";
        }

        // FA = SUBG + WTG
        // EN = RCVR + CHNL
        public void AddFA2EN(int fa, int en)
        {
            if (fa == 0) return;
            if (en == 0) return;

            Add(new int[] { fa, en });
        }

        public void foreachFA2EN(FA2ENDelegate fn)
        {
            int i = 0;
            // The callback gets a running index starting at 0, and returning false stops the walk
            // early.
            foreach (int[] row in this)
            {
                if (!fn(i++, row[0], row[1]))
                    break;
            }
        }

        public delegate bool FA2ENDelegate(int idx, int fa, int en);
    }
}

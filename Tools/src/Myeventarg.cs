/*
 * Event arguments carrying one public count, set by the constructor.
 */
using System;

namespace Tools
{
    public class Myeventarg : EventArgs {
        public int logcount;
        public Myeventarg(int count) {
            logcount = count;
        }

        public void testmethod() {
        }
    }
}

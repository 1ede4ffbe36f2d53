/*
 * Tracks each event bit in three parallel bit arrays: the raw current state, a latched events set
 * and a suppressed set. Raw changes latch an event unless it is suppressed, and callers then
 * acknowledge or suppress single bits. Each method returns true only when it changed the latch or
 * suppression state.
 */
using System;

namespace ElteBex {
    public class EventHandler {

        /// <summary>
        /// One static lock covers every method, so each test-then-set sequence is atomic across
        /// callers.
        /// </summary>
        private static Object thisLock = new Object();
        
        public static bool eventBitChanged(uint bit, bool value, byte []	actualEvents, byte []	events, byte []	suppressedEvents) {
            bool status = false;
            lock (thisLock) {
                MuxDevice.setBitValue(bit, actualEvents, value);
                // set event
                if (!MuxDevice.isBitSet(bit, suppressedEvents)) {
                    // Only a true value latches. A false value leaves a latched bit for
                    // acknowledgement to clear.
                    if (value && !MuxDevice.isBitSet(bit, events)) {
                        MuxDevice.setBitValue(bit, events, value);
                        status = true;
                    }
                }
            }
            return(status);
        }
        public static bool eventAction(uint bit, bool suppress, byte []	actualEvents, byte []	events, byte []	suppressedEvents) {
            if(suppress) {
                return eventSuppressed(bit, actualEvents, events, suppressedEvents);
            } else {
                return eventAcknowledged(bit, actualEvents, events, suppressedEvents);
            }
        }
        public static bool eventAcknowledged(uint bit, byte []	actualEvents, byte []	events, byte []	suppressedEvents) {
            bool status = false;
            lock (thisLock) {
                // Acknowledging a suppressed bit lifts suppression and re-latches the bit if its
                // raw state is still set.
                if(MuxDevice.isBitSet(bit, suppressedEvents)) {
                    MuxDevice.setBitValue(bit, suppressedEvents, false);
                    if(MuxDevice.isBitSet(bit, actualEvents)) {
                        MuxDevice.setBitValue(bit, events, true);
                    }
                    status = true;
                }
                else if(MuxDevice.isBitSet(bit, events) && !MuxDevice.isBitSet(bit, actualEvents)) {
                    MuxDevice.setBitValue(bit, events, false);
                    status = true;
                }
            }
            return status;
        }

        public static bool eventSuppressed(uint bit, byte []	actualEvents, byte []	events, byte []	suppressedEvents) {
            bool status = false;
            lock (thisLock) {
                // Suppressing also clears the latch. Suppressing an already suppressed bit returns
                // false.
                if(!MuxDevice.isBitSet(bit, suppressedEvents)) {
                    MuxDevice.setBitValue(bit, suppressedEvents, true);
                    MuxDevice.setBitValue(bit, events, false);
                    status = true;
                }
            }
            return status;
        }
    }
}

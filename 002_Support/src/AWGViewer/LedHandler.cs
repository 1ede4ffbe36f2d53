/*
 * Drives four status LEDs from per-event-type flags. The constructor gives all LEDs one shared 500
 * ms WinForms timer, sets their colours and flash interval, and switches on only the operation
 * LED. After that, newLedState compares each new flag array with the last one it applied and
 * changes only the LEDs whose inputs differ. The malfunction LED and the warning LED each merge
 * two event types: the plain type makes the LED flash, and the other type alone gives steady
 * light. getTimer hands out the shared timer so other code can run in the same rhythm.
 */
using ElteBex;
using EASWindowsFormsControlLibrary;
using System.Windows.Forms;

namespace AWGViewer
{
    public class LedHandler
    {
        private Led ledOperation;
        private Led ledMalfunction;
        private Led ledWarning;
        private Led ledAlarm;
        private Timer timer;
        /// <summary>
        /// The flag snapshot from the previous call, indexed by event type. It starts all false, so
        /// the first call that sets any flag triggers an update.
        /// </summary>
        private bool[] actEventTypes = new bool[(int)MuxDevice.EventType.NrEventTypes];

        public LedHandler(Led ledOperation, Led ledMalfunction, Led ledWarning, Led ledAlarm)
        {
            this.ledOperation = ledOperation;
            this.ledMalfunction = ledMalfunction;
            this.ledWarning = ledWarning;
            this.ledAlarm = ledAlarm;

            // One timer for all four LEDs keeps their flashing in phase.
            timer = new Timer();
            timer.Interval = 500;
            ledOperation.setTimer(timer);
            ledMalfunction.setTimer(timer);
            ledWarning.setTimer(timer);
            ledAlarm.setTimer(timer);
            timer.Enabled = true;

            ledOperation.ColorOn = System.Drawing.Color.Green;
            ledMalfunction.ColorOn = System.Drawing.Color.Yellow;
            ledWarning.ColorOn = System.Drawing.Color.Orange;
            ledAlarm.ColorOn = System.Drawing.Color.Red;

            ledOperation.FlashIntervals = "" + 500;
            ledMalfunction.FlashIntervals = "" + 500;
            ledWarning.FlashIntervals = "" + 500;
            ledAlarm.FlashIntervals = "" + 500;

            ledOperation.Active = true;
            ledMalfunction.Active = false;
            ledWarning.Active = false;
            ledAlarm.Active = false;
        }


        /// <summary>
        /// Only the indices that changed since the last call are acted on. An unchanged flag costs
        /// nothing.
        /// </summary>
        public void newLedState(bool[] newEventTypes)
        {
            for (int i = 0; i < newEventTypes.Length; i++)
            {
                if(actEventTypes[i] != newEventTypes[i])
                {
                    switch((MuxDevice.EventType)i)
                    {
                        case MuxDevice.EventType.Alarm:
                            ledAlarm.Active = newEventTypes[i];
                        break;
                        case MuxDevice.EventType.Malfunction:
                        case MuxDevice.EventType.ComMalfunction:
                            // Flash follows only Malfunction, while Active is the OR of both
                            // types. Example: Malfunction=false and ComMalfunction=true gives a
                            // steady yellow LED, and Malfunction=true gives a flashing one.
                            ledMalfunction.Flash = newEventTypes[(int)MuxDevice.EventType.Malfunction];
                            ledMalfunction.Active = newEventTypes[(int)MuxDevice.EventType.Malfunction] || newEventTypes[(int)MuxDevice.EventType.ComMalfunction];
                        break;
                        case MuxDevice.EventType.Warning:
                        case MuxDevice.EventType.CritWarning:
                            // Uses the same rule as the malfunction LED: Warning makes it flash,
                            // and CritWarning alone lights it steadily.
                            ledWarning.Flash = newEventTypes[(int)MuxDevice.EventType.Warning];
                            ledWarning.Active = newEventTypes[(int)MuxDevice.EventType.Warning] || newEventTypes[(int)MuxDevice.EventType.CritWarning];
                        break;
                        default: break;
                    }
                    if (i == (int)MuxDevice.EventType.Warning || i == (int)MuxDevice.EventType.Malfunction)
                        if (ledMalfunction.Flash && ledWarning.Flash)
                            ledMalfunction.Flash = ledWarning.Flash = true; //flash together (Malfunction flash before malfunction acknowledged)
                }
                // The snapshot is stored for every index, whether it changed or not, so the next
                // call compares against exactly this array.
                actEventTypes[i] = newEventTypes[i];
            }
        }

        public Timer getTimer()
        {
            return timer;
        }
    }
}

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
        private bool[] actEventTypes = new bool[7];

        public LedHandler(Led ledOperation, Led ledMalfunction, Led ledWarning, Led ledAlarm)
        {
            this.ledOperation = ledOperation;
            this.ledMalfunction = ledMalfunction;
            this.ledWarning = ledWarning;
            this.ledAlarm = ledAlarm;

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


        public void newLedState(bool[] newEventTypes)
        {
            for (int i = 0; i < newEventTypes.Length; i++)
            {
                if(actEventTypes[i] != newEventTypes[i])
                {
                    switch((MuxDevice.EventType)i)
                    {
                        case MuxDevice.EventType.ALARM:
                            ledAlarm.Active = newEventTypes[i];
                        break;
                        case MuxDevice.EventType.MALFUNCTION:
                        case MuxDevice.EventType.MALFUNCTION_ACKNOWLEDGEABLE:
                            ledMalfunction.Flash = newEventTypes[(int)MuxDevice.EventType.MALFUNCTION];
                            ledMalfunction.Active = newEventTypes[(int)MuxDevice.EventType.MALFUNCTION] || newEventTypes[(int)MuxDevice.EventType.MALFUNCTION_ACKNOWLEDGEABLE];
                        break;
                        case MuxDevice.EventType.WARNING:
                        case MuxDevice.EventType.WARNING_ACKNOWLEDGEABLE:
                            ledWarning.Flash = newEventTypes[(int)MuxDevice.EventType.WARNING];
                            ledWarning.Active = newEventTypes[(int)MuxDevice.EventType.WARNING] || newEventTypes[(int)MuxDevice.EventType.WARNING_ACKNOWLEDGEABLE];
                        break;
                        default: break;
                    }
                    if (i == (int)MuxDevice.EventType.WARNING || i == (int)MuxDevice.EventType.MALFUNCTION)
                        if (ledMalfunction.Flash && ledWarning.Flash)
                            ledMalfunction.Flash = ledWarning.Flash = true; //flash together (Malfunction flash before malfunction acknowledged)
                }
                actEventTypes[i] = newEventTypes[i];
            }
        }

        public Timer getTimer()
        {
            return timer;
        }
    }
}

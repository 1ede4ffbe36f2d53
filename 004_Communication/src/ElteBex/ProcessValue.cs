using System;

namespace ElteBex
{
    /// <summary>
    /// One stored curve value: time and smoke, temperature, contamination.
    /// </summary>
    public class ProcessValue
    {
        public DateTime dt;
        public float[] val = new float[3];

        public static void copyValue(ProcessValue dest, ProcessValue src, DateTime dt)
        {
            dest.dt = dt;
            Array.Copy(src.val, dest.val, dest.val.Length);
        }
    }
}

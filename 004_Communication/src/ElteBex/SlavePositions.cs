/*
 * Serializable record pairing a DeviceAddress with integer X and Y positions, all fixed at
 * construction and read through getters; serializing it also serializes the DeviceAddress.
 */
using ElteBex;
using System;

namespace ElteBex
{
    [Serializable]
    public class SlavePositions
    {
        private DeviceAddress devAddr;
        private int posX;
        private int posY;

        public SlavePositions(DeviceAddress devAddr, int posX, int posY)
        {
            this.devAddr = devAddr;
            this.posX = posX;
            this.posY = posY;
        }

        public DeviceAddress getDeviceAddress()
        {
            return devAddr;
        }

        public int getPosX()
        {
            return posX;
        }

        public int getPosY()
        {
            return posY;
        }
    }
}

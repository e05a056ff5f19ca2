/*
 * Maps a speed index to a factor in eighths: indexes 1 to 7 give (index + 1) / 8, from 0.25 up to
 * 1, while -1, 0 and any other index give 1; the constructor only stores a given value.
 */
namespace MCU_VI.Logic.BaseUnits
{
    public class ElevationSpeed
    {
        public double SpeedinGpS;

        public ElevationSpeed(double speed)
        {
            this.SpeedinGpS = speed;
        }

        public static double GetElevationSpeed(int speedIndex)
        {
            switch (speedIndex)
            {
                // For example, index 3 returns 0.5, and index 9 falls to the default, 1.
                case -1:
                case 0:
                    return 1;
                case 1:
                    return 0.25;
                case 2:
                    return 0.375;
                case 3:
                    return 0.5;
                case 4:
                    return 0.625;
                case 5:
                    return 0.75;
                case 6:
                    return 0.875;
                case 7:
                    return 1;
                default:                    
                    return 1;
            }
        }
    }
}

namespace ZenriVel.Sequence.SuperStar
{
    using System;

    internal class Acceleration
    {
        public const int ACCELERATION_MIN = -10;
        public const int ACCELERATION_MAX = 10;
        public const int ACCELERATION_TABLE_SIZE = 1001;
        public const int NBR_OF_ACCELERATION_TABLES = (ACCELERATION_MAX - ACCELERATION_MIN + 1);
        private readonly short[,] accelerationTableArray = new short[NBR_OF_ACCELERATION_TABLES, ACCELERATION_TABLE_SIZE];
        private static readonly int[] PixelOffsetFromConvergenceArray =
        {
            900, 400, 225, 142, 92, 62, 40, 26, 16, 10,
        };
        // Static fields initialise in order, so Instance comes after the table its constructor reads.
        public static Acceleration Instance { get; } = new Acceleration();

        private Acceleration()
        {
            CreateAccelerationTables();
        }

        public int GetTimeDistortion(int acceleration, int pathIndex, int pathLength, int timeDistortionIndexDivisor = 1)
        {
            // Out-of-range accelerations are clamped to -10 or 10 rather than rejected, so the
            // table row index below always falls between 0 and 20.
            acceleration = Math.Clamp(acceleration, ACCELERATION_MIN, ACCELERATION_MAX);
            // Clamping pathIndex to pathLength keeps tableIndex within 0 to 1000. For example,
            // pathIndex 5 of pathLength 20 gives entry 250.
            pathIndex = Math.Clamp(pathIndex, min: 0, max: pathLength);
            int timeOut = 0;
            // A zero or negative pathLength skips the lookup, so the result is 0 whatever the
            // multiplier is.
            if (pathLength > 0)
            {
                int tableIndex = (pathIndex * 1000) / pathLength;
                int tableArrayIndex = acceleration + ACCELERATION_MAX;
                timeOut = accelerationTableArray[tableArrayIndex, tableIndex];
            }

            // The table value, which runs from 0 to 1000, is multiplied by this argument, not
            // divided.
            timeOut *= timeDistortionIndexDivisor;

            return timeOut;
        }

        private void CreateAccelerationTables()
        {
            //each of these tables corresponds to one acceleration configuration.
            //this builds one lookup table for each configuration.
            int acceleration = ACCELERATION_MIN;
            for (int tableIndex = 0; tableIndex < NBR_OF_ACCELERATION_TABLES; tableIndex++)
            {
                CreateOneAccelerationTable(acceleration, tableIndex);
                acceleration++;
            }
        }
        private void CreateOneAccelerationTable(int acceleration, int tableIndex)
        {
            long[] tempTimeDistortion = new long[ACCELERATION_TABLE_SIZE];

            int pathLength = ACCELERATION_TABLE_SIZE;
            int pathLen_M1 = pathLength - 1;
            int accelConst = ACCELERATION_MAX;

            // An acceleration of 0 gives -1 here, so it keeps the default offset of 1000. That
            // value is never used, because the zero case builds a straight line.
            int indx = Math.Abs(acceleration) - 1;
            int offsetFromConvergence = 1000;
            if (indx >= 0 && indx < ACCELERATION_MAX)
            {
                offsetFromConvergence = PixelOffsetFromConvergenceArray[indx];
            }
            // This scales the offset to the path length. For acceleration 1 or -1 it gives (1000 *
            // 900 + 25) / 50 = 18000. For 10 or -10 it gives 200.
            offsetFromConvergence = (pathLen_M1 * offsetFromConvergence + 25) / 50;

            // This equals 1000 * 20000 * 10 = 200,000,000, which still fits in an int.
            int tempConstVal = pathLen_M1 * 20000 * accelConst;
            int accCalc = 0;
            long tempTimeMax;
            if (acceleration == 0)
            {
                // No acceleration. Do a simple table.
                for (int i = 0; i < pathLength; i++)
                {
                    tempTimeDistortion[i] = i;
                }
            }
            // Positive acceleration starting slow and increasing
            else if (acceleration > 0)
            {
                for (int i = 0; i < pathLength; i++)
                {
                    tempTimeDistortion[i] = accCalc; // Calculate the offset for this position
                    // Each step is 200,000,000 / (10i + offset), so the steps shrink along the
                    // path. At acceleration 10 the step is 1,000,000 at i = 0 and about 19,607 at
                    // i = 1000.
                    accCalc += tempConstVal / ((i * accelConst) + offsetFromConvergence);
                }
            }
            // Negative acceleration starting fast and slowing down.
            else
            {
                for (int i = 0; i < pathLength; i++)
                {
                    tempTimeDistortion[i] = accCalc; // Calculate the offset for this position
                    // This mirrors the positive case, so the steps grow toward the end of the
                    // path.
                    accCalc += tempConstVal / (((pathLen_M1 - i) * accelConst) + offsetFromConvergence);
                    // Increment educated guess for next position. Using smaller value makes it bigger
                }
            }

            // Normalize to 1000, so there is a fixed point to work with
            tempTimeMax = tempTimeDistortion[pathLen_M1];
            // Each row is divided by its own last entry, so every table starts at 0 and ends at
            // exactly 1000, and the values fit in a short.
            for (int i = 0; i < pathLength; i++)
            {
                double temp = tempTimeDistortion[i];
                temp = (temp * 1000) / tempTimeMax;
                accelerationTableArray[tableIndex, i] = (short)temp;
            }
        }
    }

}

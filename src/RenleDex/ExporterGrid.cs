/*
 * A 3D grid defined by a min corner, a max corner and a division count per axis. It is serialized
 * as three little-endian arrays in that order.
 */
namespace RenleDex {
    public class ExporterGrid {
        private readonly float[] min;
        private readonly float[] max;
        private readonly int[] division;

        /// <summary>
        /// C# evaluates arguments left to right, so min, max and division are read in the same
        /// order writeToStream writes them.
        /// </summary>
        public static ExporterGrid fromStream(CtmInputStream input) {
            return new ExporterGrid(input.readLittleFloatArray(3), input.readLittleFloatArray(3), input.readLittleIntArray(3));
        }

        public ExporterGrid(float[] min, float[] max, int[] division) {
            this.min = min;
            this.max = max;
            this.division = division;
        }

        public void writeToStream(CtmOutputStream output) {
            output.writeLittleFloatArray(min);
            output.writeLittleFloatArray(max);
            output.writeLittleIntArray(division);
        }

        /// <summary>
        /// The grid is valid when each array has three entries, each division is at least 1, and
        /// max is at least min on every axis. An axis of zero size passes.
        /// </summary>
        public bool checkIntegrity() {
            if (min.Length != 3) return false;
            if (max.Length != 3) return false;
            if (division.Length != 3) return false;
            foreach (int i in division) if (i < 1) return false;
            for (int i = 0; i < 3; i++) if (max[i] < min[i]) return false;
            return true;
        }

        public float[] getMin() { return min; }
        public float[] getMax() { return max; }
        public int[] getDivision() { return division; }
        /// <summary>
        /// Gives the cell size per axis. For example, min 0, max 10 and division 4 give 2.5. It
        /// divides by division, so run checkIntegrity first.
        /// </summary>
        public float[] getSize() {
            float[] size = new float[3];
            for (int i = 0; i < 3; i++) size[i] = (max[i] - min[i]) / division[i];
            return size;
        }
    }
}

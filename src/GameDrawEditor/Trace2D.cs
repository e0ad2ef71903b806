/*
 * Holds a flag, three floats and an info string, with no behavior.
 */
namespace GameDrawEditor {
    public class Trace2D {
        public bool test = false;
        public float t1 = 0;
        public float t2 = 0;
        public float t3 = 0;

        public string info = "huh";
    }
}

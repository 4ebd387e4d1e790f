/*
 * Adds a settable DefaultId to MotionRowDefault and passes the optional guid on to the base
 * constructor.
 */
using ZenriVel.Preview;

namespace ZenriVel.Sequence {

    public class MotionRowEditResult : MotionRowDefault {

        public MotionRowEditResult(string guid = null) : base(guid) { }

        public string DefaultId { get; set; }
    }
}

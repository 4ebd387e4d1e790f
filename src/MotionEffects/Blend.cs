namespace ZenriVel.Sequence.MotionEffects
{
    /// <summary>
    /// Contains the blend factor and the positions for that factor.
    /// Also, can be used to create a chase effect, which is an even number
    /// of factors, where odd factors are zero.
    /// </summary>
    internal class Blend
    {
        /// <summary>
        /// An empty blend with no factors or positions.
        /// </summary>
        public Blend()
            : this(0)
        {
        }

        /// <summary>
        /// Factors and Positions are allocated at the same length, because each position belongs to
        /// the factor with the same index. Callers replacing either array must keep the two lengths
        /// matched.
        /// </summary>
        public Blend(int count)
        {
            Factors = new float[count];
            Positions = new float[count];
        }
        /// <summary>
        /// One factor for each blend. If being used to create chase effect
        /// this must be an even number with the even members zero.
        /// </summary>
        public float[] Factors { get; set; }

        /// <summary>
        /// One position for each factor. These are the percentages
        /// for where along the contributing pixels the factor is at
        /// its maximum.
        /// </summary>
        public float[] Positions { get; set; }
    }
}
